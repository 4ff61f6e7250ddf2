/*
 * Wraps the framework network credential with URL adjustment and SOAP header members. AdjustUrl
 * cuts a case-insensitive "/wssecurity" segment and everything after it from a URI. NeedSignature
 * reports false, and the signing and header members write nothing.
 */
namespace Vallenex.Net
{
    using System;
    using System.IO;
    using System.Net;
    using System.Xml;

    public class NetworkCredential : System.Net.NetworkCredential, ICredentials, ICredentialsByHost
    {
        public NetworkCredential(string pUserName, string pPassword)
            : base(pUserName, pPassword)
        {
        }

        public NetworkCredential(string pUserName, string pPassword, string pDomain)
            : base(pUserName, pPassword, pDomain)
        {
        }

        public Uri AdjustUrl(Uri url)
        {
            return new Uri(GetUriWithoutWSSecurity(url));
        }

        internal static string GetUriWithoutWSSecurity(Uri url)
        {
            string text = url.AbsoluteUri;
            // Only the first occurrence matters, since everything from it onward is dropped.
            int i = text.IndexOf("/wssecurity", StringComparison.OrdinalIgnoreCase);
            if (i != -1)
            {
                text = text.Substring(0, i);
            }
            return text;
        }

        public bool NeedSignature
        {
            get
            {
                return false;
            }
        }

        public void Sign(Stream pStream)
        {
            
        }

        public void EmitExtraSoapHeaderNamespaceAliases(System.Xml.XmlWriter pWriter)
        {
            
        }

        public void SerializeExtraSoapHeaders(XmlWriter pWriter, string pElement)
        {
        }
    }
}
