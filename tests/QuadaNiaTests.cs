using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BigramService;
using QuadaNia.Summarizer;
using Vallenex.Core;
using Vallenex.Summarizer;
using Xunit;

namespace Tests
{
	public class QuadaNiaTests
	{
		const string Html =
			"<html><head><style>p{color:red}</style></head><body>" +
			"<p>Hi team,</p><p>The budget review moved to Thursday.</p>" +
			"<p>Please send the budget figures before the review, see <a href='https://intranet.example.com/budget'>https://intranet.example.com/budget</a> for the template.</p>" +
			"<p>Best regards</p><p>John Smith<br>Senior Manager, Acme Corp<br>+1 555 123 4567</p><div><br></div>" +
			"<div>From: Mary Jones &lt;mary.jones@other.org&gt;<br>Sent: Monday<br>To: John Smith<br>Subject: budget</div>" +
			"<p>Can we meet about the budget?</p><p>Thanks</p><p>Mary Jones<br>Team Lead, Other Org</p></body></html>";

		[Fact]
		public void SummarizesAnHtmlMailWithoutItsSignatureAndQuotedHeader()
		{
			var result = new MessageSummarizer().PerformSummarization(new MessageSummarizerRequest
			{
				Subject = "Budget review",
				Body = Html,
				BodyTextIsHtml = true,
				From = new SmtpAddress("john.smith@acme.com", "John Smith")
			});

			Assert.True(result.SummaryIsRelevant);
			Assert.Contains("Please send the budget figures before the review", result.Summary);
			Assert.DoesNotContain("<", result.Summary);
			Assert.Equal(new[] { "budget", "review" }, result.Keywords.Take(2).Select(k => k.ToLowerInvariant()));
			Assert.Contains("budget", result.Stems);
			Assert.Contains("Can we meet about the budget?", result.FilteredText);
			Assert.DoesNotContain("From:", result.FilteredText);
			Assert.DoesNotContain("Senior Manager", result.FilteredText);
		}

		[Fact]
		public void SummarizesAnEmptyMailToNothing()
		{
			var result = new MessageSummarizer().PerformSummarization(new MessageSummarizerRequest { Body = null, BodyTextIsHtml = true });

			Assert.Equal(string.Empty, result.Summary);
			Assert.Empty(result.Keywords);
			Assert.Empty(result.Stems);
			Assert.False(result.SummaryIsRelevant);
		}

		[Fact]
		public void InsertsTheSummaryAfterTheBodyTagOnceAndRemovesIt()
		{
			const string body = "<html><body class='x'><p>Text</p></body></html>";

			string once = MessageSummarizer.InsertSummaryInHtml(body, "first\nsecond", "<div>{0}</div>");
			string twice = MessageSummarizer.InsertSummaryInHtml(once, "new", "<div>{0}</div>");

			Assert.Equal("<html><body class='x'><!--VallenexSummary--><div>first<br>second</div><!--EndVallenexSummary--><p>Text</p></body></html>", once);
			Assert.Equal("<html><body class='x'><!--VallenexSummary--><div>new</div><!--EndVallenexSummary--><p>Text</p></body></html>", twice);
			Assert.Equal(body, MessageSummarizer.RemoveSummaryFromHtml(twice));
		}

		[Fact]
		public void KeywordsMakeRoomForBigramsUpToFour()
		{
			var result = new MessageSummarizerResult { Keywords = new List<string> { "a", "b", "c" }, Bigrams = new List<string> { "x y", "z w" } };

			Assert.Equal(new[] { "a", "b", "x y", "z w" }, result.GetKeywordsAndBigramList());
		}

		[Fact]
		public void GetsRankedBigramsFromTheService()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			using (var service = new BigramServiceHost(port, "SecureBigramSvc/NltkWebService.svc"))
			{
				BigramExtractor.ServiceUrl = service.Url;
				var bigrams = BigramExtractor.GetBigrams("The budget review moved. The Budget Review needs figures. Budget review figures arrive soon.");

				Assert.Equal("budget review", bigrams[0].Entry);
				Assert.True(bigrams.Zip(bigrams.Skip(1), (a, b) => a.Score >= b.Score).All(x => x));
			}

			// With the service gone the failure is logged and the caller gets null.
			Assert.Null(BigramExtractor.GetBigrams("budget review"));
		}
	}
}
