using System;
using System.Collections.Generic;
using Vallenex.Core;

namespace Vallenex.Business.Mail
{
	#region MemoryMessageItem
	/// <summary>
	/// Read-only snapshot of a message; mutators, attachments and IsFullyLoaded throw
	/// NotSupportedException.
	/// </summary>
	public class MemoryMessageItem : IMessageItem
	{
		readonly ItemId _itemId;
		readonly string _subject;
		readonly SmtpAddress _from;
		readonly DateTime _dateTimeReceived;
		readonly SmtpAddress _sender;
		readonly List<SmtpAddress> _replyTo;
		readonly List<SmtpAddress> _toRecipients;
		readonly List<SmtpAddress> _ccRecipients;
		readonly List<SmtpAddress> _bccRecipients;
		readonly string _topic;
		readonly MessageBody _body;
		bool _hasAttachments;
		readonly bool _isRead;
		readonly MessageStatusType _status;
		readonly Dictionary<MetadataProperty.WellKnownId, MetadataProperty> _properties = new Dictionary<MetadataProperty.WellKnownId, MetadataProperty>();

		/// <summary>
		/// Constructs a MemoryMessageItem from a copy of a IMessageItem (doesn't set attachements)
		/// </summary>
		public MemoryMessageItem(IMessageItem pSourceMessage)
		{
			if (null == pSourceMessage)
			{
				throw new ArgumentNullException("pSourceMessage");
			}

			_itemId = pSourceMessage.ItemId;
			_subject = pSourceMessage.Subject;
			_from = pSourceMessage.From;
			_sender = pSourceMessage.Sender;
			_dateTimeReceived = pSourceMessage.DateTimeReceived;
			// Recipient lists are copied so later changes to the source's lists do not reach the
			// snapshot; the addresses themselves are shared.
			_replyTo = new List<SmtpAddress>(pSourceMessage.ReplyTo);
			_toRecipients = new List<SmtpAddress>(pSourceMessage.ToRecipients);
			_ccRecipients = new List<SmtpAddress>(pSourceMessage.CcRecipients);
			_bccRecipients = new List<SmtpAddress>(pSourceMessage.BccRecipients);
			_topic = pSourceMessage.ConversationTopic;
			_body = pSourceMessage.Body;
			_isRead = pSourceMessage.IsRead;
			// Status is captured once, so the snapshot keeps the value derived at copy time.
			_status = pSourceMessage.Status;
			_hasAttachments = pSourceMessage.HasAttachments;

			// Copy high-level metadata properties (we're only interested in the ones from the message
			MetadataProperty pData;

			// Only message-level metadata ids are copied; other ids return null from
			// GetMetadataProperty.
			foreach (MetadataProperty.WellKnownId id in MetadataProperty.WellKnownId.AllMessageIds)
			{
				pData = pSourceMessage.GetMetadataProperty(id);

				if (null != pData)
				{
					_properties.Add(id, pData);
				}
			}
		}

		/// <summary>
		/// Retrieves metadata information, also data that exists outside sitting messages, such as recipients
		/// and tracking numbers
		/// </summary>
		public override MetadataProperty GetMetadataProperty(MetadataProperty.WellKnownId pPropertyId)
		{
			MetadataProperty pMetadata;

			if (!_properties.TryGetValue(pPropertyId, out pMetadata))
			{
				return null;
			}

			return pMetadata;
		}

		/// <summary>
		/// This method isn't supported for performance reasons
		/// </summary>
		public override void SetMetadataProperty(MetadataProperty pProperty)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Set metadata properties
		/// </summary>
		public override void SetMetadataProperties(IEnumerable<MetadataProperty> pPropertyEnum)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Unsupported, MemoryMessageItem doesn't support attachments
		/// </summary>
		public override ICollection<IEmailAttachment> GetAttachments(EmailAttachmentType pRequestedTypes)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the ID of the email message
		/// </summary>
		/// <remarks>Only the ChangeKey of the identification is comparable</remarks>
		public override ItemId ItemId
		{
			get
			{
				return _itemId;
			}
		}

		/// <summary>
		/// Gets the mail subject
		/// </summary>
		public override string Subject
		{
			get
			{
				return _subject;
			}
		}

		/// <summary>
		/// Gets the email address of the message sender
		/// </summary>
		public override SmtpAddress From
		{
			get
			{
				return _from;
			}
		}

		/// <summary>
		/// Gets the DateTime on which the message was sent/strore in the mailsotre
		/// </summary>
		public override DateTime DateTimeReceived
		{
			get
			{
				return _dateTimeReceived;
			}
		}

		/// <summary>
		/// Gets the SmtpAddress of the account that is supposed to send the message.
		/// This might be a different email address than From, ie. a "on behalf" case.
		/// </summary>
		public override SmtpAddress Sender
		{
			get
			{
				return _sender;
			}
		}

		/// <summary>
		/// Gets the email address of the ReplyTo recipients
		/// </summary>
		public override List<SmtpAddress> ReplyTo
		{
			get
			{
				return _replyTo;
			}
		}

		/// <summary>
		/// Gets the email address of the recipients
		/// </summary>
		public override List<SmtpAddress> ToRecipients
		{
			get
			{
				return _toRecipients;
			}
		}

		/// <summary>
		/// Gets the email address of the CC recipients
		/// </summary>
		public override List<SmtpAddress> CcRecipients
		{
			get
			{
				return _ccRecipients;
			}
		}

		/// <summary>
		/// Gets the email address of the BCC recipients (only if present, otherwise empty list)
		/// </summary>
		public override List<SmtpAddress> BccRecipients
		{
			get
			{
				return _bccRecipients;
			}
		}

		/// <summary>
		/// Gets the email thread
		/// </summary>
		public override string ConversationTopic
		{
			get
			{
				return _topic;
			}
		}

		/// <summary>
		/// Gets the message body. If message wasn't loaded with MessageItem.Load or by finding it through an Exchange service, body will be null
		/// </summary>
		public override MessageBody Body
		{
			get
			{
				return _body;
			}
		}

		/// <summary>
		/// Gets true if message contains at least 1 attachment (distinction file / inline is not available)
		/// </summary>
		public override bool HasAttachments
		{
			get
			{
				return _hasAttachments;
			}
		}

		/// <summary>
		/// Gets and sets the read/unread status
		/// </summary>
		public override bool IsRead
		{
			get
			{
				return _isRead;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets true if message has at least been loaded/fetched ones. If false
		/// then message only has header information (as provider in an enumeration)
		/// </summary>
		public override bool IsFullyLoaded
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Status of the message
		/// </summary>
		public override MessageStatusType Status
		{
			get
			{
				// Returns the captured value rather than re-deriving it from metadata as the base
				// getter does.
				return _status;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
	}
	#endregion
}
