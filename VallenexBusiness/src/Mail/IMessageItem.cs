using System;
using System.Collections.Generic;
using System.IO;

using Vallenex.Core;
using Vallenex.Core.Utilities;

namespace Vallenex.Business.Mail
{
	/// <summary>
	/// Base for every message representation; identity, status derivation and the optional
	/// text-analysis properties live here, while storage access is left to subclasses.
	/// </summary>
	public abstract class IMessageItem
	{
		private const int FlagStatusComplete = 1;
		private const int FlagStatusFlagged = 2;

		#region Abstract definitions
		/// <summary>
		///  Retrieves a metadata property (can be null if property isn't present)
		/// </summary>
		public abstract MetadataProperty GetMetadataProperty(MetadataProperty.WellKnownId pPropertyId);

		/// <summary>
		/// Set metadata properties
		/// </summary>
		public abstract void SetMetadataProperty(MetadataProperty pProperty);

		/// <summary>
		/// Set metadata properties
		/// </summary>
		public abstract void SetMetadataProperties(IEnumerable<MetadataProperty> pPropertyEnum);
		#endregion

		#region Abstract members

		/// <summary>
		/// Gets the ID of the email message
		/// </summary>
		/// <remarks>Only the ChangeKey of the identification is comparable</remarks>
		public abstract ItemId ItemId { get; }

		/// <summary>
		/// Gets the mail subject
		/// </summary>
		public abstract string Subject { get; }

		/// <summary>
		/// Gets the email address of the message sender
		/// </summary>
		public abstract Core.SmtpAddress From { get; }

		/// <summary>
		/// Gets the DateTime on which the message was sent/strore in the mailsotre
		/// </summary>
		public abstract DateTime DateTimeReceived { get; }

		/// <summary>
		/// Gets the SmtpAddress of the account that is supposed to send the message.
		/// This might be a different email address than From, ie. a "on behalf" case.
		/// </summary>
		public abstract Core.SmtpAddress Sender { get; }

		/// <summary>
		/// Gets the email address of the ReplyTo recipients
		/// </summary>
		public abstract List<Core.SmtpAddress> ReplyTo { get; }
		
		/// <summary>
		/// Gets the email address of the recipients
		/// </summary>
		public abstract List<Core.SmtpAddress> ToRecipients { get; }

		/// <summary>
		/// Gets the email address of the CC recipients
		/// </summary>
		public abstract List<Core.SmtpAddress> CcRecipients { get; }
		
		/// <summary>
		/// Gets the email address of the BCC recipients (only if present, otherwise empty list)
		/// </summary>
		public abstract List<Core.SmtpAddress> BccRecipients { get; }

		/// <summary>
		/// Gets the email thread
		/// </summary>
		public abstract string ConversationTopic { get; }

		/// <summary>
		/// Gets the message body. If message wasn't loaded with MessageItem.Load or by finding it through an Exchange service, body will be null
		/// </summary>
		public abstract MessageBody Body { get; }

		/// <summary>
		/// Gets true if message contains at least 1 attachment (distinction file / inline is not available)
		/// </summary>
		public abstract bool HasAttachments { get; }

		/// <summary>
		/// Gets a enumerable collection of IEmailAttachment entries
		/// </summary>
		public abstract ICollection<IEmailAttachment> GetAttachments(EmailAttachmentType pRequestedTypes);

		/// <summary>
		/// Gets and sets the read/unread status
		/// </summary>
		public abstract bool IsRead { get; set; }

		/// <summary>
		/// Gets true if message has at least been loaded/fetched ones. If false
		/// then message only has header information (as provider in an enumeration)
		/// </summary>
		public abstract bool IsFullyLoaded { get; }
		#endregion Abstract members

        #region Public methods
		/// <summary>
        /// Equals base on ItemId comparison
		/// </summary>
		public override bool Equals(object obj)
		{
            // Identity is the item's universal id only, so two versions of the same message with
            // different change keys compare equal.
            IMessageItem other = obj as IMessageItem;
            return other != null && other.ItemId.UniversalId().Equals(this.ItemId.UniversalId());
		}

        /// <summary>
        /// Get hashcode base on ItemId
        /// </summary>
        public override int GetHashCode()
        {
            // Must stay consistent with Equals: hashing the universal id lets old and updated
            // copies of one message share a dictionary slot.
            return this.ItemId.UniversalId().GetHashCode();
        }

		/// <summary>
		/// For debugging
		/// </summary>
		public override string ToString()
		{
			// Reads Status, which queries metadata, so calling this on a wrapper with a failing
			// store can throw.
			return String.Format("[IMessageItem: ItemId={0}, From={1}, DateTimeReceived={2} (local), HasAttachments={3}, IsRead={4} Status={5}]",
				ItemId,
				From,
				DateTimeReceived.ToLocalTime(),
				HasAttachments,
				IsRead,
				Status);
		}
        #endregion

		#region Virtual string
		/// <summary>
		/// Gets or sets the folder
		/// </summary>
		public virtual string Folder
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the associated company
		/// </summary>
		public virtual string Company
		{
			// Optional capability: subclasses that carry a company override both accessors; the
			// base throws so a missing override fails loudly.
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public virtual string Summary
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public virtual List<string> Keywords
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public virtual List<string> Bigrams
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public virtual List<string> Stems
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		#endregion

		#region Virtual Filtered Data
		public virtual string FilteredText
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets the previous status of the message. Setting the status is needed for MessageStatusType = Done to
		/// implement 'undo clearing of flagged status'
		/// </summary>
		public MessageStatusType PreviousStatus { get; protected set; }

		/// <summary>
		/// Status of the message, an impropoer way of accessing the status of the message.
		/// Parser will target the metadata property FlagStatus, Status will target Status.
		/// </summary>
		public virtual MessageStatusType Status
		{
			get
			{
				// The client's flag status wins over the stored Status property; the cast assumes
				// FlagStatus is always stored as an integer property.
				MetadataPropertyInt data = (MetadataPropertyInt)GetMetadataProperty(MetadataProperty.WellKnownId.FlagStatus);

				if (null != data)
				{
					switch (data.Value)
					{
						// 1 (complete) maps to Done and 2 (flagged) maps to Think; any other flag
						// value, such as 0, counts as Priority.
						case FlagStatusComplete:
							return MessageStatusType.Done;
						case FlagStatusFlagged:
							return MessageStatusType.Think;
						default:
							return MessageStatusType.Priority;
					}
				}

				// Fallback to the application's own Status property, whose integer value is cast
				// straight to the enum without range checking.
				data = (MetadataPropertyInt)GetMetadataProperty(MetadataProperty.WellKnownId.Status);

				if (null != data)
				{
					return (MessageStatusType)data.Value;
				}

				// Messages with neither property are treated as Priority.
				return MessageStatusType.Priority;
			}
			// The setter writes the Status property, and the flag status too where one exists,
			// since the getter reads that first.
			set
			{
				// Do nothing when the status doesn't change
				if (Status == value)
				{
					return;
				}

				// Save the previous value
				PreviousStatus = Status;

				int intValue = (int)value;

				MetadataProperty metaData = new MetadataPropertyInt(MetadataProperty.WellKnownId.Status, intValue);

				SetMetadataProperty(metaData);

				if (null != GetMetadataProperty(MetadataProperty.WellKnownId.FlagStatus))
				{
					int flagValue = value == MessageStatusType.Done ? FlagStatusComplete : value == MessageStatusType.Think ? FlagStatusFlagged : 0;
					SetMetadataProperty(new MetadataPropertyInt(MetadataProperty.WellKnownId.FlagStatus, flagValue));
				}
			}
		}

		/// <summary>
		/// Gets a collection of message attachments, other than inline images. Kept for compatibility with existing
		/// code. This property is a synonim for GetAttachments(EmailAttachmentType.File)
		/// </summary>
		public ICollection<IEmailAttachment> Attachments
		{
			get { return GetAttachments(EmailAttachmentType.File); }
		}
		#endregion
	}
}
