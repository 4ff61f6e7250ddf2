/*
 * Forwards every abstract member of IMessageItem to one inner item fixed at construction, so a
 * subclass overrides only what it changes. Members that already have a body in IMessageItem are
 * not forwarded. Status runs the inherited logic against the inner item's metadata through the
 * forwarded metadata methods. Folder and PreviousStatus belong to this wrapper and start unset.
 * Equals and GetHashCode use the forwarded ItemId, so a wrapper equals its inner item.
 */
using System;
using System.Collections.Generic;
using Vallenex.Core;

namespace Vallenex.Business.Mail
{
    public class WrappedMessageItem : IMessageItem
    {
        /// <summary>
        /// Inner item. It is readonly and never null once the constructor returns, so derived
        /// classes may use it without checks.
        /// </summary>
        protected readonly IMessageItem _messageItem;

        public WrappedMessageItem(IMessageItem pMessageItem)
            : base()
        {
            if (pMessageItem == null)
            {
                throw new ArgumentNullException("pMessageItem");
            }
            _messageItem = pMessageItem;
        }

        public override MetadataProperty GetMetadataProperty(MetadataProperty.WellKnownId pPropertyId)
        {
            return _messageItem.GetMetadataProperty(pPropertyId);
        }

        /// <summary>
        /// Writes land on the inner item, so setting Status on the wrapper changes the inner item's
        /// status and flag metadata.
        /// </summary>
        public override void SetMetadataProperty(MetadataProperty pProperty)
        {
            _messageItem.SetMetadataProperty(pProperty);
        }

        public override void SetMetadataProperties(IEnumerable<MetadataProperty> pPropertyEnum)
        {
            _messageItem.SetMetadataProperties(pPropertyEnum);
        }

        public override ICollection<IEmailAttachment> GetAttachments(EmailAttachmentType pRequestedTypes)
        {
            return _messageItem.GetAttachments(pRequestedTypes);
        }

        public override ItemId ItemId
        {
            get { return _messageItem.ItemId; }
        }

        public override string Subject
        {
            get { return _messageItem.Subject; }
        }

        public override SmtpAddress From
        {
            get { return _messageItem.From; }
        }

        public override DateTime DateTimeReceived
        {
            get { return _messageItem.DateTimeReceived; }
        }

        public override SmtpAddress Sender
        {
            get { return _messageItem.Sender; }
        }

        public override List<SmtpAddress> ReplyTo
        {
            get { return _messageItem.ReplyTo; }
        }

        public override List<SmtpAddress> ToRecipients
        {
            get { return _messageItem.ToRecipients; }
        }

        public override List<SmtpAddress> CcRecipients
        {
            get { return _messageItem.CcRecipients; }
        }

        public override List<SmtpAddress> BccRecipients
        {
            get { return _messageItem.BccRecipients; }
        }

        public override string ConversationTopic
        {
            get { return _messageItem.ConversationTopic; }
        }

        public override MessageBody Body
        {
            get { return _messageItem.Body; }
        }

        public override bool HasAttachments
        {
            get { return _messageItem.HasAttachments; }
        }

        public override bool IsRead
        {
            get
            {
                return _messageItem.IsRead;
            }
            // Writes through to the inner item, so the inner type's rules apply; for example,
            // MemoryMessageItem throws NotSupportedException here.
            set
            {
                _messageItem.IsRead = value;
            }
        }

        public override bool IsFullyLoaded
        {
            get { return _messageItem.IsFullyLoaded; }
        }
    }
}
