// Stand-in for the avatar service and the professional network's public pages, on 127.0.0.1
// (plain HTTP GET). From a data folder it serves:
//   /avatar/<md5 of lower-case address>  the picture avatars/<address>.png, else 404;
//   /pub/dir/<first>/<last>  a directory page with one vcard per person of people.tsv
//     (first, last, title or empty, picture) of that name;
//   /company/<name>  a company page with the logo of companies.tsv (name, logo), else 404;
//   any other path ending in a file of images/  that picture.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class PictureServer
    {
        private readonly string _data;
        private readonly TcpListener _listener;

        public PictureServer(string pDataFolder)
        {
            _data = pDataFolder;
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client = _listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(state => Answer(client));
            }
        }

        private void Answer(TcpClient pClient)
        {
            using (pClient)
            {
                NetworkStream stream = pClient.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                string path = request.Length > 1 ? Uri.UnescapeDataString(request[1].Split('?')[0]) : "/";
                string type = "text/html; charset=utf-8";
                byte[] body = Find(path, ref type);
                string head = body == null
                    ? "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                    : string.Format("HTTP/1.0 200 OK\r\nContent-Type: {0}\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", type, body.Length);
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                if (body != null)
                {
                    stream.Write(body, 0, body.Length);
                }
            }
        }

        private byte[] Find(string pPath, ref string pType)
        {
            string[] parts = pPath.Trim('/').Split('/');
            if (parts.Length == 2 && parts[0] == "avatar")
            {
                pType = "image/png";
                string avatar = Directory.GetFiles(Path.Combine(_data, "avatars"))
                    .FirstOrDefault(file => Md5(Path.GetFileNameWithoutExtension(file).ToLowerInvariant()) == parts[1].ToLowerInvariant());
                return avatar == null ? null : File.ReadAllBytes(avatar);
            }
            if (parts.Length == 4 && parts[0] == "pub" && parts[1] == "dir")
            {
                StringBuilder page = new StringBuilder("<html><body><ol>\n");
                foreach (string[] person in Records("people.tsv").Where(p => Same(p[0], parts[2]) && Same(p[1], parts[3])))
                {
                    page.Append("<li class=\"vcard\">\n");
                    page.AppendFormat("<img src=\"{0}/mpr/mpr/shrink_40_40/p/{1}\" class=\"photo\">\n", BaseUrl, person[3]);
                    page.AppendFormat("<span class=\"given-name\">{0}</span> <span class=\"family-name\">{1}</span>\n", WebUtility.HtmlEncode(person[0]), WebUtility.HtmlEncode(person[1]));
                    page.Append(person[2].Length == 0 ? "<dl class=\"vcard-basic\"></dl>\n"
                        : string.Format("<dl class=\"vcard-basic\"><dd class=\"title\">{0}</dd></dl>\n", WebUtility.HtmlEncode(person[2])));
                    page.Append("</li>\n");
                }
                return Encoding.UTF8.GetBytes(page.Append("</ol></body></html>\n").ToString());
            }
            if (parts.Length == 2 && parts[0] == "company")
            {
                string[] company = Records("companies.tsv").FirstOrDefault(c => Same(c[0], parts[1]));
                return company == null ? null : Encoding.UTF8.GetBytes(string.Format(
                    "<html><body><div class=\"image-wrapper\"><img src=\"{0}/media/p/{1}\" alt=\"{2}\" class=\"logo\"></div></body></html>\n",
                    BaseUrl, company[1], WebUtility.HtmlEncode(company[0])));
            }
            string image = Path.Combine(_data, "images", parts[parts.Length - 1]);
            pType = "image/png";
            return parts[parts.Length - 1].Length > 0 && File.Exists(image) ? File.ReadAllBytes(image) : null;
        }

        private string[][] Records(string pFile)
        {
            return File.ReadAllLines(Path.Combine(_data, pFile))
                .Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split('\t'))
                .ToArray();
        }

        private static bool Same(string a, string b)
        {
            return string.Compare(a, b, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreNonSpace) == 0;
        }

        private static string Md5(string pText)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(pText)).Select(b => b.ToString("x2")));
            }
        }
    }
}
