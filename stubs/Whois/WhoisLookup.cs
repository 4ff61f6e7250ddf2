// Stand-in for the Cogworks.Core.Whois library (not served): asks one whois server over TCP
// (the port-43 protocol: the name and CRLF out, the answer read until the server closes) and
// reads the registrant and registrar from the answer's "Key: value" lines.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Cogworks.Core.Whois.Domain;

namespace Cogworks.Core.Whois
{
    public class WhoisLookup
    {
        /// <summary>
        /// Setting: the whois server asked, as host[:port].
        /// </summary>
        public static string Server = "whois.internic.net:43";

        private const int Timeout = 5000;

        public WhoisRecord Lookup(string pDomain)
        {
            string[] server = Server.Split(':');
            using (TcpClient client = new TcpClient())
            {
                if (!client.ConnectAsync(server[0], server.Length > 1 ? int.Parse(server[1]) : 43).Wait(Timeout))
                {
                    throw new TimeoutException("No answer from whois server " + Server);
                }
                client.ReceiveTimeout = Timeout;
                NetworkStream stream = client.GetStream();
                byte[] query = Encoding.ASCII.GetBytes(pDomain + "\r\n");
                stream.Write(query, 0, query.Length);
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return Parse(reader.ReadToEnd());
                }
            }
        }

        private static WhoisRecord Parse(string pAnswer)
        {
            WhoisRecord record = new WhoisRecord();
            string[] lines = pAnswer.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string key = lines[i].Substring(0, colon).Trim().ToLowerInvariant();
                string value = lines[i].Substring(colon + 1).Trim();
                if (value.Length == 0)
                {
                    continue;
                }
                if (key == "registrant organization" && record.Registrant == null)
                {
                    record.Registrant = value;
                }
                else if (key == "registrar" && record.Registrar == null)
                {
                    record.Registrar = value;
                }
            }
            return record;
        }
    }
}
