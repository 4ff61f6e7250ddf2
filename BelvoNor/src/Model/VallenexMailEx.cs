using Vallenex.Core;
using Vallenex.Summarizer;

namespace BelvoNor.Model
{
    /// <summary>
    /// A model mail together with its account, sender addresses and summary.
    /// </summary>
    public class VallenexMailEx
    {
        public ZoominAccount Account { get; set; }
        public ZoominMail EMail { get; set; }
        public SmtpAddress Sender { get; set; }
        public SmtpAddress From { get; set; }
        public MessageSummarizerResult Summary { get; set; }
    }
}
