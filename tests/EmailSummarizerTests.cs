using System.Linq;
using System.Net.Mail;
using Bratatra.Ep.Summarizer.Engine.EmailSummarizer;
using Xunit;

namespace Tests
{
	public class EmailSummarizerTests
	{
		internal const string Mail =
			"Hi team,\r\n" +
			"The budget review moved to Thursday.\r\n" +
			"Please send the budget figures before the review, see https://intranet.example.com/budget for the template.\r\n" +
			"Best regards\r\n" +
			"John Smith\r\n" +
			"Senior Manager, Acme Corp\r\n" +
			"+1 555 123 4567\r\n" +
			"Travel plans for the offsite are still open.\r\n" +
			"\r\n" +
			"From: Mary Jones <mary.jones@other.org>\r\n" +
			"Sent: Monday\r\n" +
			"To: John Smith\r\n" +
			"Subject: budget\r\n" +
			"Can we meet about the budget?\r\n" +
			"Thanks\r\n" +
			"Mary Jones\r\n" +
			"Team Lead, Other Org\r\n";

		static readonly MailAddress Sender = new MailAddress("john.smith@acme.com", "John Smith");

		[Fact]
		public void CleanerDropsHeadersSignaturesLinksAndFarewells()
		{
			var cleaner = new EmailContentsCleaner(Mail, Sender);
			string text = cleaner.GetFilteredText();

			Assert.Contains("The budget review moved to Thursday.", text);
			Assert.DoesNotContain("https://", text);
			Assert.DoesNotContain("Best regards", text);
			Assert.DoesNotContain("Senior Manager", text);
			Assert.DoesNotContain("555", text);
			Assert.DoesNotContain("From:", text);
			Assert.DoesNotContain("Mary Jones", text);
			Assert.Equal("Hi team,\r\nThe budget review moved to Thursday.\r\nPlease send the budget figures before the review, see  for the template.\r\n", cleaner.GetFilteredFirstPart());

			// The first line after the signature and after the header block are mail text.
			Assert.Contains("Travel plans for the offsite are still open.", text);
			Assert.Contains("Can we meet about the budget?", text);
			Assert.Equal(text, cleaner.GetFilteredText());
		}

		[Fact]
		public void HeaderDetectionFindsTheQuotedHeaderBlock()
		{
			var blocks = new EmailHeaderDetection().LocateTextBlocks(Mail);

			Assert.Equal(new[] { "9:4" }, blocks.Select(b => b.Offset + ":" + b.Count));
		}

		[Fact]
		public void SignatureDetectionFindsTheNameLineAndTheLinesBelowIt()
		{
			var blocks = new EmailSignatureDetection { Username = "John Smith", Email = "john.smith@acme.com" }.LocateTextBlocks(Mail);

			// Name, title and phone; the prose line after them is not part of the signature.
			Assert.Equal(new[] { "4:3" }, blocks.Select(b => b.Offset + ":" + b.Count));
		}

		[Fact]
		public void ExtractorSummarizesTheCleanedMailAndRanksKeywords()
		{
			var extractor = new EmailSummaryAndKeywordExtractor();
			string summary;
			var keywords = extractor.GetSummaryAndKeywords(Mail, Sender, out summary);

			Assert.Contains("budget", summary);
			Assert.DoesNotContain("Mary", summary);
			Assert.Equal("budget", keywords[0].Value);
			Assert.Equal(new[] { "budget", "review" }, keywords.Take(2).Select(k => k.Stem));
			Assert.Equal(keywords.Select(k => k.Value.ToLowerInvariant()).Distinct().Count(), keywords.Count);

			// TF-IDF weighs a word by the sentences it is spread over: "budget" is in three
			// sentences, "review" in two, so their weights come closer than their counts.
			var tfidf = extractor.GetTFIDFSummaryAndKeywords(Mail, Sender, out summary);
			double plainRatio = keywords[0].TermFrequency / keywords[1].TermFrequency;
			double tfidfRatio = tfidf.First(k => k.Stem == "budget").TermFrequency / tfidf.First(k => k.Stem == "review").TermFrequency;
			Assert.True(tfidfRatio < plainRatio);
		}
	}
}
