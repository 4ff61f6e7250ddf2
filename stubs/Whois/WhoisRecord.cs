// Stand-in for the Cogworks.Core.Whois library (not served): the parts of a whois answer that
// WhoisLookup reads.
namespace Cogworks.Core.Whois.Domain
{
    public class WhoisRecord
    {
        public string Registrant { get; set; }
        public string Registrar { get; set; }
    }
}
