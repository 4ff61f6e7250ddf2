// Stand-in for the licence server (WCF ILicenseService over SOAP 1.1) that 011's LicenseTaskFactory
// calls at ZoominSettings.LicenseServer: an HttpListener on 127.0.0.1. It knows only the accounts it
// is given, sells no licence and opens no new account, so no check is ever Ok: a malformed address
// gets InvalidMailAddress, an unknown user or a wrong password InvalidUserOrPassword, a known user
// LicenseExpired with the end of its last licence, a request to create an account or to set a
// subscription RestrictedMethod. RequestUrls returns the URLs it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;

namespace Stubs.LicenseService
{
    public class LicenseServiceHost : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";
        static readonly XNamespace Contract = "http://schemas.datacontract.org/2004/07/LicenseServer";
        static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";

        public class Account
        {
            public string Password;
            public DateTime LicenseEnd;
        }

        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> _urls = new Dictionary<string, string>();

        /// <summary>
        /// Serves at http://127.0.0.1:port/path/ (for example ".../LicenseService.svc/").
        /// </summary>
        public LicenseServiceHost(int port, string path)
        {
            Url = "http://127.0.0.1:" + port + "/" + path.Trim('/') + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        public string Url { get; private set; }

        /// <summary>
        /// Each request, as "Operation email", in arrival order.
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        public void AddAccount(string email, string password, DateTime licenseEnd)
        {
            _accounts[email] = new Account { Password = password, LicenseEnd = licenseEnd };
        }

        public void SetUrl(string name, string url)
        {
            _urls[name] = url;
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

            string action = (context.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            XElement call = XDocument.Load(context.Request.InputStream).Descendants(Tempuri + operation).FirstOrDefault();
            Func<string, string> arg = name => call == null ? null : (string)call.Element(Tempuri + name);

            XElement answer;
            lock (Requests)
                Requests.Add(operation + " " + arg("email"));
            switch (operation)
            {
                case "Check":
                    answer = Result(operation, Check(arg("email"), arg("password"), arg("createAccount") == "true"));
                    break;
                case "SetSubscription":
                    answer = Result(operation, Refuse("RestrictedMethod", DateTime.MinValue));
                    break;
                case "RequestUrls":
                    answer = new XElement(Tempuri + "RequestUrlsResult", new XAttribute(XNamespace.Xmlns + "a", Arrays),
                        _urls.Select(u => new XElement(Arrays + "KeyValueOfstringstring",
                            new XElement(Arrays + "Key", u.Key), new XElement(Arrays + "Value", u.Value))));
                    answer = new XElement(Tempuri + "RequestUrlsResponse", answer);
                    break;
                default:
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    return;
            }

            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", answer));
            byte[] body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        XElement[] Check(string email, string password, bool createAccount)
        {
            if (!IsMailAddress(email))
                return Refuse("InvalidMailAddress", DateTime.MinValue);

            Account account;
            if (!_accounts.TryGetValue(email, out account))
                return createAccount ? Refuse("RestrictedMethod", DateTime.MinValue) : Refuse("InvalidUserOrPassword", DateTime.MinValue);
            if (account.Password != password)
                return Refuse("InvalidUserOrPassword", DateTime.MinValue);
            return Refuse("LicenseExpired", account.LicenseEnd);
        }

        static bool IsMailAddress(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;
            try
            {
                return new MailAddress(email).Address == email;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        static XElement[] Refuse(string code, DateTime end)
        {
            return new[]
            {
                new XElement(Contract + "EndDate", XmlConvertDate(end)),
                new XElement(Contract + "LicenseType", "Invalid"),
                new XElement(Contract + "RCode", code)
            };
        }

        static string XmlConvertDate(DateTime date)
        {
            return System.Xml.XmlConvert.ToString(date, System.Xml.XmlDateTimeSerializationMode.Utc);
        }

        static XElement Result(string operation, XElement[] members)
        {
            return new XElement(Tempuri + operation + "Response",
                new XElement(Tempuri + operation + "Result", new XAttribute(XNamespace.Xmlns + "a", Contract), members));
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
