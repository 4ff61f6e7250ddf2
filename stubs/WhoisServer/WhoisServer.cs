// Stand-in for a whois server (port-43 protocol) on 127.0.0.1: reads one query line per
// connection, answers with the domain's record from a tab-separated data file (domain,
// registrant organization, registrar) or "No match", and closes the connection.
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

        public WhoisServer(string pDataFile)
        {
            foreach (string line in File.ReadAllLines(pDataFile))
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 3 && !line.StartsWith("#"))
                {
                    _records[fields[0]] = fields;
                }
            }
            _listener = new TcpListener(IPAddress.Loopback, 0);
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
    }
}
