// Stand-in for the NLTK bigram web service that BigramExtractor (003) reaches through
// BigramExtractor.ServiceUrl: an HttpListener on 127.0.0.1 answering the SOAP 1.1 call
// INltkWebService/GetBigrams with the word bigrams of the sent text, ranked by frequency-weighted
// pointwise mutual information; bigrams holding a stop word or a word under 3 letters are left out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace BigramService
{
    public class BigramServiceHost : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";
        static readonly XNamespace Contract = "http://schemas.datacontract.org/2004/07/QuadaNia.NltkWeb";
        static readonly HashSet<string> StopWords = new HashSet<string>(
            "the and for are but not you all any can had her was one our out has him his how its may who did get she too use that with have this will your from they been were said each which their what there when would about into than then them these some could other more also just over only very".Split(' '));

        readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Starts serving at http://127.0.0.1:port/path/ (for example ".../NltkWebService.svc/").
        /// </summary>
        public BigramServiceHost(int port, string path)
        {
            Url = "http://127.0.0.1:" + port + "/" + path.Trim('/') + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        public string Url { get; private set; }

        static List<KeyValuePair<string, double>> RankBigrams(string text)
        {
            string[] tokens = Regex.Matches(text.ToLowerInvariant(), @"[a-z][a-z'-]*").Cast<Match>().Select(m => m.Value).ToArray();
            var words = tokens.GroupBy(t => t).ToDictionary(g => g.Key, g => g.Count());
            var pairs = new Dictionary<string, int>();
            for (int i = 0; i + 1 < tokens.Length; i++)
            {
                if (tokens[i].Length < 3 || tokens[i + 1].Length < 3 || StopWords.Contains(tokens[i]) || StopWords.Contains(tokens[i + 1]))
                    continue;
                string pair = tokens[i] + " " + tokens[i + 1];
                pairs[pair] = pairs.TryGetValue(pair, out int n) ? n + 1 : 1;
            }
            return pairs.Select(p =>
                {
                    string[] w = p.Key.Split(' ');
                    double score = p.Value * Math.Log((double)tokens.Length * p.Value / (words[w[0]] * words[w[1]]), 2);
                    return new KeyValuePair<string, double>(p.Key, score);
                })
                .OrderByDescending(p => p.Value).ToList();
        }

        void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // closed
            }

            string content = (string)XDocument.Load(context.Request.InputStream).Descendants(Tempuri + "content").FirstOrDefault() ?? string.Empty;
            var response = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body",
                    new XElement(Tempuri + "GetBigramsResponse",
                        new XElement(Tempuri + "GetBigramsResult", new XAttribute(XNamespace.Xmlns + "a", Contract),
                            new XElement(Contract + "Bigrams",
                                RankBigrams(content).Select(b => new XElement(Contract + "Bigram",
                                    new XElement(Contract + "Collocation", b.Key),
                                    new XElement(Contract + "Score", b.Value))))))));

            byte[] body = Encoding.UTF8.GetBytes(response.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
