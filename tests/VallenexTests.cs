using System;
using System.Collections.Generic;
using System.Linq;
using Vallenex.Core;
using Vallenex.Core.Common.Helper;
using Vallenex.Core.Common.Model;
using Vallenex.Model;
using Xunit;

namespace Tests
{
	[Collection("Lower parts")]
	public class VallenexTests
	{
		private static EvaluationRequestParameters Mail(string sender, string folder, params string[] stems)
		{
			var p = new EvaluationRequestParameters { Folder = folder, Stems = stems.ToList() };
			p.AddSender(new SmtpAddress(sender));
			return p;
		}

		[Fact]
		public void StackFilterEvaluatesAMailAndSurvivesXml()
		{
			var john = new SmtpAddress("John.Doe@acme.com", "John Doe");
			var root = (MessageFilterAnd)MessageFilterHelper.GenerateSenderFilter(john, "john", "doe", "Acme");
			var senders = new MessageFilterOr();
			senders.Add(root.List[0]);
			senders.Add(new FromHostMessageFilter(new SmtpAddress("ann@globex.com")));
			root.List[0] = senders;
			root.Add(new ContainsKeywordMessageFilter(new[] { "invoice", "march" }));
			root.Add(new FolderMessageFilter { Folders = { "Inbox" } });

			string xml = MessageFilterHelper.AsXmlString(root);
			Assert.NotNull(xml);
			var back = MessageFilterHelper.FromXmlString(xml);
			Assert.Equal(root.GetFilterKey(), back.GetFilterKey());

			foreach (var filter in new StackFilterBase[] { root, back })
			{
				Assert.True(filter.Evaluate(Mail("JOHN.DOE@ACME.COM", "inbox", "March", "invoice", "pay")));
				Assert.True(filter.Evaluate(Mail("bob@Globex.com", "Inbox", "invoice", "march")));
				Assert.False(filter.Evaluate(Mail("bob@initech.com", "Inbox", "invoice", "march")));
				Assert.False(filter.Evaluate(Mail("john.doe@acme.com", "Inbox", "invoice")));
				Assert.False(filter.Evaluate(Mail("john.doe@acme.com", "Sent", "invoice", "march")));
			}
			Assert.Equal(StackFilterCategory.VIP | StackFilterCategory.Company | StackFilterCategory.About, MessageFilterHelper.GetCombinedCategories(back));
			Assert.Equal("invoice+march+John.Doe@acme.com", MessageFilterHelper.GenerateDummyEmail(back).Address);
		}

		[Fact]
		public void CreateStackHelperBuildsAndMergesFilters()
		{
			var sender = new SmtpAddress("assistant@acme.com", "Assistant");
			var from = new SmtpAddress("boss@corp.acme.com", "Boss");
			var helper = new CreateStackHelper(sender, from, new List<string> { "red  car", "invoice" });

			Assert.Equal(new[] { "Assistant (assistant@acme.com)", "Boss (boss@corp.acme.com)", "acme.com", "corp.acme.com" },
				helper.FromFilters.Select(f => f.Title));
			Assert.Equal(new[] { "red  car", "invoice" }, helper.AboutFilters.Select(f => f.Title));

			var merged = CreateStackHelper.MergeFilters(
				new List<StackFilterBase> { helper.FromFilters[1].Filter },
				helper.AboutFilters.Select(f => f.Filter).ToList());
			Assert.Equal("From: boss@corp.acme.com AND About: car,invoice,red", merged.GetFilterKey());
			Assert.True(merged.Evaluate(Mail("boss@corp.acme.com", "Inbox", "red", "car", "invoice")));
			Assert.False(merged.Evaluate(Mail("assistant@acme.com", "Inbox", "red", "car", "invoice")));

			Assert.Null(CreateStackHelper.MergeFilters(helper.FromFilters.Take(2).Select(f => f.Filter).ToList(), new List<StackFilterBase>()));
		}

		[Fact]
		public void QuickRepliesSynchronizeWithTheGivenList()
		{
			var replies = new QuickReplyCollection();
			replies.SynchronizeQuickReplies(new List<QuickReply>());
			Assert.Equal(5, replies.Count);

			replies.SynchronizeQuickReplies(new List<QuickReply>
			{
				new QuickReply("Let's discuss.", "Call me."),
				new QuickReply("", "untitled"),
				new QuickReply("Thanks", "Thank you!"),
			});
			Assert.Equal(new[] { "Let's discuss.", "Thanks" }, replies.Select(r => r.Title));
			Assert.Equal("Call me.", replies["Let's discuss."].Body);

			System.Collections.Specialized.NotifyCollectionChangedEventArgs change = null;
			replies.CollectionChanged += (s, e) => change = e;
			replies[1] = new QuickReply("Later", "Later.");
			Assert.Equal("Thanks", change.OldItems.Cast<QuickReply>().Single().Title);
			Assert.Equal("Later", replies[1].Title);
		}

		[Fact]
		public void SmtpAddressNormalisesAndComparesByAddress()
		{
			Assert.Equal("john.doe@acme.com", SmtpAddress.NormalizeAddress(" SMTP:John.Doe@Acme.COM ", true));
			Assert.Equal("smtp:john.doe@acme.com", SmtpAddress.NormalizeAddress("SMTP:John.Doe@Acme.COM", false));
			Assert.True(SmtpAddress.IsValidSmtpAddress("smtp:alias@acme.com"));
			Assert.False(SmtpAddress.IsValidSmtpAddress("X500:/o=Acme/ou=Exchange/cn=Recipients/cn=jdoe"));
			Assert.False(SmtpAddress.IsValidSmtpAddress("John Doe <john@acme.com>"));

			var counts = new Dictionary<SmtpAddress, int> { { new SmtpAddress("John.Doe@Acme.com", "John"), 1 } };
			Assert.True(counts.ContainsKey(new SmtpAddress("john.doe@acme.com")));

			var contact = new BasicContact { Address = new SmtpAddress("john_doe@acme.com") };
			contact.DeduceNamesFromAddress();
			Assert.Equal(new[] { "john", "doe", "acme" }, new[] { contact.FirstName, contact.LastName, contact.CompanyName });
		}

		[Fact]
		public void ExchangeVersionFollowsServerBuilds()
		{
			Assert.Equal(MSExchangeVersion.Unknown, ExchangeHelper.GetExchangeVersion(null));
			Assert.Equal(MSExchangeVersion.Exchange2013, ExchangeHelper.GetExchangeVersion(new Version(15, 0, 516, 28)));
			Assert.Equal(MSExchangeVersion.Exchange2010_SP3, ExchangeHelper.GetExchangeVersion(new Version(14, 3, 123, 4)));
			Assert.Equal(MSExchangeVersion.Exchange2010_SP2_RU4, ExchangeHelper.GetExchangeVersion(new Version(14, 2, 318, 4)));
			Assert.Equal(MSExchangeVersion.Exchange2007, ExchangeHelper.GetExchangeVersion(new Version(8, 0, 685, 24)));
		}
	}
}
