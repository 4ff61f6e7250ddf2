using System;
using System.Collections.Generic;
using System.Linq;
using Vallenex.Business.Contact;
using Vallenex.Business.Mail;
using Vallenex.Core;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A message held in memory, its metadata in a dictionary, as a store would give it.
	/// </summary>
	public class TestMessage : IMessageItem
	{
		readonly Dictionary<MetadataProperty.WellKnownId, MetadataProperty> _metadata = new Dictionary<MetadataProperty.WellKnownId, MetadataProperty>();
		readonly ItemId _id;
		readonly List<SmtpAddress> _to;

		public TestMessage(string pId, params string[] pTo)
		{
			_id = new ItemId(pId);
			_to = pTo.Select(a => new SmtpAddress(a)).ToList();
		}

		public TestMessage With(MetadataProperty.WellKnownId pId, int pValue)
		{
			SetMetadataProperty(new MetadataPropertyInt(pId, pValue));
			return this;
		}

		public override MetadataProperty GetMetadataProperty(MetadataProperty.WellKnownId pPropertyId)
		{
			MetadataProperty property;
			return _metadata.TryGetValue(pPropertyId, out property) ? property : null;
		}

		public override void SetMetadataProperty(MetadataProperty pProperty) { _metadata[pProperty.Id] = pProperty; }
		public override void SetMetadataProperties(IEnumerable<MetadataProperty> pPropertyEnum) { foreach (MetadataProperty p in pPropertyEnum) SetMetadataProperty(p); }
		public override ICollection<IEmailAttachment> GetAttachments(EmailAttachmentType pRequestedTypes) { return new List<IEmailAttachment>(); }
		public override ItemId ItemId { get { return _id; } }
		public override string Subject { get { return "Subject " + _id; } }
		public override SmtpAddress From { get { return new SmtpAddress("me@home.test"); } }
		public override DateTime DateTimeReceived { get { return new DateTime(2014, 3, 1); } }
		public override SmtpAddress Sender { get { return From; } }
		public override List<SmtpAddress> ReplyTo { get { return new List<SmtpAddress>(); } }
		public override List<SmtpAddress> ToRecipients { get { return _to; } }
		public override List<SmtpAddress> CcRecipients { get { return new List<SmtpAddress>(); } }
		public override List<SmtpAddress> BccRecipients { get { return new List<SmtpAddress>(); } }
		public override string ConversationTopic { get { return Subject; } }
		public override MessageBody Body { get { return null; } }
		public override bool HasAttachments { get { return false; } }
		public override bool IsRead { get; set; }
		public override bool IsFullyLoaded { get { return true; } }
	}

	public class BusinessTests
	{
		/// <summary>
		/// Contact folders and a directory held in lists.
		/// </summary>
		class ListContactSource : ExchangeContactSource
		{
			public List<SbContact> Folders = new List<SbContact>();
			public List<SbContact> Directory = new List<SbContact>();
			public SmtpAddress MailboxAsked;
			public Exception Failure;

			protected override List<SbContact> FindInContactFolders(SmtpAddress pSmtpAddress)
			{
				if (Failure != null)
				{
					throw Failure;
				}
				return Folders.Where(c => c.SmtpAddress.Equals(pSmtpAddress)).ToList();
			}

			protected override List<SbContact> ResolveNameInGALAndContactFolders(string pName, SmtpAddress pSmtpAddressToMatchOnMailbox = null)
			{
				MailboxAsked = pSmtpAddressToMatchOnMailbox;
				return Directory.Where(c => c.Name == pName).ToList();
			}
		}

		[Fact]
		public void FindMergesFolderAndDirectoryContactsAndWrapsFailures()
		{
			ListContactSource source = new ListContactSource();
			source.Folders.Add(new SbContact("jd", "jd", "", new SmtpAddress("jdoe@acme.test")) { Title = "CTO" });
			source.Directory.Add(new SbContact("John Doe", "John", "Doe", new SmtpAddress("jdoe@acme.test", "John Doe")) { Company = "Acme" });

			SmtpAddress address = new SmtpAddress("jdoe@acme.test", "John Doe");
			SbContact found = source.Find(address);
			Assert.Equal("John Doe", found.Name);
			Assert.Equal("CTO", found.Title);
			Assert.Equal("Acme", found.Company);
			Assert.Same(address, source.MailboxAsked);

			// Nothing found: the address alone by address, nothing by name.
			SbContact unknown = source.Find(new SmtpAddress("ann.lee@other.test"));
			Assert.Equal("ann", unknown.FirstName);
			Assert.Equal("lee", unknown.LastName);
			Assert.Null(source.Find("Nobody"));
			Assert.Equal("Acme", source.Find("John Doe").Company);

			source.Failure = new InvalidOperationException("store closed");
			Assert.IsType<InvalidOperationException>(Assert.Throws<MailException>(() => source.Find(address)).InnerException);
			MailException mailFailure = new MailException("offline");
			source.Failure = mailFailure;
			Assert.Same(mailFailure, Assert.Throws<MailException>(() => source.Find(address)));
			Assert.Throws<ArgumentNullException>(() => source.Find((SmtpAddress)null));
			Assert.Throws<ArgumentException>(() => source.Find(""));
		}

		[Fact]
		public void StatusComesFromFlagStatusThenFromStatusMetadata()
		{
			Assert.Equal(MessageStatusType.Done, new TestMessage("1").With(MetadataProperty.WellKnownId.FlagStatus, 1).Status);
			Assert.Equal(MessageStatusType.Think, new TestMessage("2").With(MetadataProperty.WellKnownId.FlagStatus, 2).Status);
			Assert.Equal(MessageStatusType.Priority, new TestMessage("3").With(MetadataProperty.WellKnownId.FlagStatus, 0).Status);
			Assert.Equal(MessageStatusType.Think, new TestMessage("4").With(MetadataProperty.WellKnownId.Status, (int)MessageStatusType.Think).Status);
			Assert.Equal(MessageStatusType.Priority, new TestMessage("5").Status);

			// The setter writes the Status metadata and remembers the previous status; a flag
			// status still wins when reading.
			TestMessage message = new TestMessage("6");
			message.Status = MessageStatusType.Done;
			Assert.Equal(MessageStatusType.Done, message.Status);
			Assert.Equal(MessageStatusType.Priority, message.PreviousStatus);
			message.With(MetadataProperty.WellKnownId.FlagStatus, 2);
			Assert.Equal(MessageStatusType.Think, message.Status);
			message.Status = MessageStatusType.Done;
			Assert.Equal(MessageStatusType.Done, message.Status);
		}

		[Fact]
		public void MemorySnapshotKeepsStatusAndMessageMetadata()
		{
			TestMessage source = new TestMessage("7", "a@x.test").With(MetadataProperty.WellKnownId.FlagStatus, 1).With(MetadataProperty.WellKnownId.StackEvalChecksum, 42);
			MemoryMessageItem copy = new MemoryMessageItem(source);
			source.With(MetadataProperty.WellKnownId.FlagStatus, 2);
			source.ToRecipients.Clear();

			Assert.Equal(MessageStatusType.Done, copy.Status);
			Assert.Equal(42, ((MetadataPropertyInt)copy.GetMetadataProperty(MetadataProperty.WellKnownId.StackEvalChecksum)).Value);
			Assert.Single(copy.ToRecipients);
			Assert.True(source.Equals(copy));
		}

		[Fact]
		public void ChangedMessageItemReportsStatusReadAndFolderChanges()
		{
			TestMessage current = new TestMessage("8") { Folder = "Inbox" };
			TestMessage updated = new TestMessage("8") { Folder = "Archive", IsRead = true };
			updated.With(MetadataProperty.WellKnownId.FlagStatus, 2);

			ChangedMessageItem changed = new ChangedMessageItem(current, updated);
			Assert.Equal(MessageChange.Status | MessageChange.Read | MessageChange.Folder, changed.Changes);
			Assert.Same(updated, changed.UpdatedMessage);

			// A flag status of 1 and a Status of Done are the same status.
			TestMessage flagged = new TestMessage("9") { Folder = "Inbox" }.With(MetadataProperty.WellKnownId.FlagStatus, 1);
			TestMessage stored = new TestMessage("9") { Folder = "Inbox" }.With(MetadataProperty.WellKnownId.Status, (int)MessageStatusType.Done);
			Assert.Equal(MessageChange.None, ChangedMessageItem.GetMessageChanges(flagged, stored));
		}

		[Fact]
		public void MessageEnumeratorFetchesBatchesUntilTheOffsetRunsOut()
		{
			List<IMessageItem> mailbox = Enumerable.Range(1, 5).Select(i => (IMessageItem)new TestMessage(i.ToString())).ToList();
			List<int> requestedOffsets = new List<int>();
			GetNextMessageBatchDelegate nextBatch = (ref int offset, out int total) =>
			{
				requestedOffsets.Add(offset);
				total = mailbox.Count;
				IEnumerator<IMessageItem> batch = mailbox.Skip(offset).Take(2).ToList().GetEnumerator();
				offset = offset + 2 < mailbox.Count ? offset + 2 : -1;
				return batch;
			};

			List<string> seen = new List<string>();
			using (MessageEnumerator messages = new MessageEnumerator(nextBatch))
			{
				while (messages.MoveNext())
				{
					seen.Add(messages.Current.ItemId.UniversalId());
				}
				Assert.False(messages.MoveNext());
			}

			Assert.Equal(new[] { "1", "2", "3", "4", "5" }, seen);
			Assert.Equal(new[] { 0, 2, 4 }, requestedOffsets);
		}

		[Fact]
		public void MergeFillsGapsAndPrefersRealNames()
		{
			SbContact fromAddress = new SbContact(new SmtpAddress("jdoe@acme.test"));
			Assert.True(fromAddress.NamesAreFromSmtpAddress);

			SbContact fromDirectory = new SbContact("John Doe", "John", "Doe", new SmtpAddress("jdoe@acme.test", "John Doe")) { Company = "Acme Inc.", Title = "CTO" };
			fromDirectory.Type = SbContact.ContactType.VIP;
			SbContact fromFolder = new SbContact("Johnny", "Johnny", "D", new SmtpAddress("jdoe@acme.test")) { Company = "Other", Score = 5 };
			fromFolder.Type = SbContact.ContactType.Company;

			fromAddress.Merge(fromDirectory);
			Assert.Equal("John", fromAddress.FirstName);
			Assert.Equal("Doe", fromAddress.LastName);
			Assert.Equal("John Doe", fromAddress.SmtpAddress.DisplayName);
			Assert.Equal("acme", fromAddress.ShortCompany);

			// MergeAll copies the first contact and only fills its gaps from the rest; the type
			// comes from the last.
			SbContact merged = SbContact.MergeAll(new List<SbContact> { fromDirectory, fromFolder });
			Assert.NotSame(fromDirectory, merged);
			Assert.Equal("John Doe", merged.Name);
			Assert.Equal("Acme Inc.", merged.Company);
			Assert.Equal("CTO", merged.Title);
			Assert.Equal(5, merged.Score);
			Assert.Equal(SbContact.ContactType.Company, merged.Type);
			Assert.Null(SbContact.MergeAll(null));
		}
	}
}
