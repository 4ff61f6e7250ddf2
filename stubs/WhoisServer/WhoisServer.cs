// Stand-in for a whois server (port-43 protocol) on 127.0.0.1: reads one query line per
// connection, answers with the domain's record from a tab-separated data file (domain,
// registrant organization, registrar) or "No match", and closes the connection.
// Run: WhoisServer [port] [data file]; port 0 picks a free one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class WhoisServer
    {
        private readonly Dictionary<string, string[]> _records = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private readonly TcpListener _listener;

        public WhoisServer(string pDataFile, int pPort = 0)
        {
            foreach (string line in File.ReadAllLines(pDataFile))
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 3 && !line.StartsWith("#"))
                {
                    _records[fields[0]] = fields;
                }
            }
            _listener = new TcpListener(IPAddress.Loopback, pPort);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        private void Serve()
        {
            while (true)
            {
                using (TcpClient client = _listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    string query = new StreamReader(stream, Encoding.ASCII).ReadLine();
                    string[] record;
                    string answer = query != null && _records.TryGetValue(query.Trim(), out record)
                        ? string.Format("Domain Name: {0}\r\nRegistrar: {2}\r\nRegistrant Organization: {1}\r\n", record)
                        : string.Format("No match for \"{0}\".\r\n", query);
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        public static void Main(string[] args)
        {
            WhoisServer server = new WhoisServer(args.Length > 1 ? args[1] : "whois.tsv", args.Length > 0 ? int.Parse(args[0]) : 4343);
            Console.WriteLine("whois stand-in on 127.0.0.1:{0}; Enter stops it", server.Port);
            Console.ReadLine();
        }
    }
}
