using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Bratatra.Ep.Summarizer.Engine.EmailSummarizer;
using Bratatra.EP.Summarizer.Engine.Interface;
using Bratatra.EP.Summarizer.Engine.OpenTextSummarizer;

// For keywords
using Bratatra.Ep.Summarizer.LCS;

public class EmailSummaryAndKeywordExtractor
{
    // Summary and keyword extractor engine
    private SummaryAndKeywordExtractor _summaryAndKeywordsExtractor;

    public EmailSummaryAndKeywordExtractor()
    {
        try
        {
            _summaryAndKeywordsExtractor = new SummaryAndKeywordExtractor();
        }
        catch (Exception ex)
        {
            // Any failure while building the engine is wrapped, and the original exception is kept
            // as the inner exception.
            throw new Exception("Cannot initialize keyword extractor engine", ex);
        }
    }

    /// <summary>
    /// Process and retrieve the summary and keywords for the given email text
    /// </summary>
    /// <param name="pText"></param>
    /// <param name="pSender"></param>
    /// <param name="pSummary"></param>
    public List<IKeyword> GetSummaryAndKeywords(string pText, MailAddress pSender, out string pSummary)
    {
        // Before we call our engine, make some cleanup by taking out the signature and the email headers
        // This is to avoid situations in which a significant keyword is watched out for that shouldn't be
        EmailContentsCleaner emailCleaner = new EmailContentsCleaner(pText, pSender, EmailContentsCleaner.ProcessMailPart.All);
        // Headers and signature are removed before extraction, so text quoted from earlier
        // messages does not add keywords.
        string filteredText = emailCleaner.GetFilteredText();

        List<IKeyword> foundKeywords = _summaryAndKeywordsExtractor.GetSummaryAndKeywords(new StringReader(filteredText), false, out pSummary);

        // The keywords are filtered again by the same cleaner.
        return emailCleaner.CleanedKeywords(foundKeywords);
    }

    /// <summary>
    /// Get the keywords for this text... all of them
    /// </summary>
    /// <param name="pText"></param>
    /// <returns></returns>
    public List<IKeyword> GetKeywords(string pText, MailAddress pSender)
    {
        // Before we call our engine, make some cleanup by taking out the signature and the email headers
        // This is to avoid situations in which a significant keyword is watched out for that shouldn't be
        EmailContentsCleaner emailCleaner = new EmailContentsCleaner(pText, pSender, EmailContentsCleaner.ProcessMailPart.All);
        string filteredText = emailCleaner.GetFilteredText();

        List<IKeyword> foundKeywords = _summaryAndKeywordsExtractor.GetKeywords(new StringReader(filteredText), false);
        return emailCleaner.CleanedKeywords(foundKeywords);
    }

    // Used for backwards compatibility for digest 
    public List<IKeyword> GetKeywords(string pText)
    {
        // This overload skips cleaning and passes the raw text to the engine.
        return _summaryAndKeywordsExtractor.GetKeywords(new StringReader(pText), false);
        
    }

    /// <summary>
    /// Generate a summary for this email
    /// </summary>
    /// <param name="pText"></param>
    /// <returns></returns>
    public string GetSummary(string pText, MailAddress pSender)
    {
        // Before we call our engine, make some cleanup by taking out the signature and the email headers
        // This is to avoid situations in which a significant keyword is watched out for that shouldn't be
        EmailContentsCleaner emailCleaner = new EmailContentsCleaner(pText, pSender, EmailContentsCleaner.ProcessMailPart.All);
        string filteredText = emailCleaner.GetFilteredText();

        return _summaryAndKeywordsExtractor.GetSummary(new StringReader(filteredText), false);
    }

    /// <summary>
    /// Get approximate keywords using TFIDFSummaryAndKeywords
    /// </summary>
    /// <param name="pText"></param>
    /// <param name="pSender"></param>
    /// <returns></returns>
    public List<IKeyword> GetTFIDFSummaryAndKeywords(string pText, MailAddress pSender,
        out string pSummary)
    {
        // Before we call our engine, make some cleanup by taking out the signature and the email headers
        // This is to avoid situations in which a significant keyword is watched out for that shouldn't be
        EmailContentsCleaner emailCleaner = new EmailContentsCleaner(pText, pSender, EmailContentsCleaner.ProcessMailPart.All);
        string filteredText = emailCleaner.GetFilteredText();

        // The true flag selects the TF-IDF mode. Otherwise it is the same as
        // GetSummaryAndKeywords.
        List<IKeyword> foundKeywords = _summaryAndKeywordsExtractor.GetSummaryAndKeywords(new StringReader(filteredText), true, out pSummary);

        return emailCleaner.CleanedKeywords(foundKeywords);
    }

    private static MailAddress GetSenderFromEnveloppe(string emailFile)
    {
        MailAddress sender = null;

        // The envelope file has the same path as the message with its extension replaced. For
        // example, "msg.eml" becomes "msg.enveloppe".
        string enveloppeFile = Path.Combine(Path.GetDirectoryName(emailFile), Path.GetFileNameWithoutExtension(emailFile)) + ".enveloppe";
        
        if (File.Exists(enveloppeFile))
        {
            StreamReader reader = new StreamReader(enveloppeFile);
            string content = reader.ReadToEnd();
            reader.Close();
            // Removing all spaces also removes spaces inside a display name.
            content = content.Replace(" ", ""); //we have up to three spaces added to the enveloppe in the AdminServer
            // Splitting on both CR and LF leaves empty entries between them, which the prefix
            // search skips.
            string[] lines = content.Split(Environment.NewLine.ToCharArray());
            // First throws if no line starts with "sender".
            string senderLine = lines.First(x => x.StartsWith("sender", StringComparison.InvariantCultureIgnoreCase));
            // Only the text between the first and second colon is used.
            string[] parts = senderLine.Split(':');

            if (parts.Length > 1)
            {
                try
                {
                    // An address that cannot be parsed leaves the sender null.
                    sender = new MailAddress(parts[1]);
                }
                catch
                {

                }
            }
        }



            return sender;
    }

    public ICollection<IKeyword> GetKeywordsFromFile(string emailFile)
    {
        StreamReader reader = new StreamReader(emailFile);
        string allText = reader.ReadToEnd();
        reader.Close();

        string summary;
        // The sender is null when there is no envelope file. The summary is discarded.
        return this.GetSummaryAndKeywords(allText, GetSenderFromEnveloppe(emailFile), out summary);
    }
}
