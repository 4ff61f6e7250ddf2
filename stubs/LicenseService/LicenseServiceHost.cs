// Stand-in for the licence server (WCF ILicenseService over SOAP 1.1) that 011's LicenseTaskFactory
// calls at ZoominSettings.LicenseServer: an HttpListener on 127.0.0.1. It knows no account, sells no
// licence and opens no new account, so no check is ever Ok: a malformed address gets
// InvalidMailAddress, a request to create an account RestrictedMethod, any other user
// InvalidUserOrPassword. RequestUrls returns no URL.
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

        readonly HttpListener _listener = new HttpListener();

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
                    answer = Result(operation, Check(arg("email"), arg("createAccount") == "true"));
                    break;
                case "RequestUrls":
                    answer = new XElement(Tempuri + "RequestUrlsResponse", new XElement(Tempuri + "RequestUrlsResult"));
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

        XElement Check(string email, bool createAccount)
        {
            if (!IsMailAddress(email))
                return Refuse("InvalidMailAddress");
            return createAccount ? Refuse("RestrictedMethod") : Refuse("InvalidUserOrPassword");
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

        // The licence's type and end date are left out: the client reads them as Invalid and no date.
        static XElement Refuse(string code)
        {
            return new XElement(Contract + "RCode", code);
        }

        static XElement Result(string operation, XElement member)
        {
            return new XElement(Tempuri + operation + "Response",
                new XElement(Tempuri + operation + "Result", new XAttribute(XNamespace.Xmlns + "a", Contract), member));
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
