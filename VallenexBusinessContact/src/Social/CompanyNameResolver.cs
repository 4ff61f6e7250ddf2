/*
 * Resolves the company name behind a mail host by trying a WHOIS lookup, then the organization in
 * the TLS certificate served at CertificateProbeUrl, then the host itself. Results are kept per
 * host in a process-wide concurrent map, which both the synchronous and asynchronous paths read
 * first. The asynchronous path keeps one pending task per host in a lock-guarded dictionary.
 * Callers for a host already in flight attach their callback to that task, and once the task has
 * the name it fires every attached callback and removes the entry under the same lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Cogworks.Core.Whois;
using Cogworks.Core.Whois.Domain;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Core;
using Vallenex.Net;

namespace Vallenex.Business.Contact.Social
{
    public static class CompanyNameResolver
    {
        /// <summary>
        /// Pending lookups by host; this is a plain dictionary, so every read and write goes
        /// through lock(_resolveTasks).
        /// </summary>
        private static Dictionary<string, CompanyResolveTask> _resolveTasks = new Dictionary<string, CompanyResolveTask>();
        private static readonly ConcurrentDictionary<string, string> _companyHostToName = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Setting: the address whose TLS certificate names the company; {0} is the mail host.
        /// </summary>
        public static string CertificateProbeUrl = "https://www.{0}/";

        public class CompanyResolveTask
        {
            public string Host;
            public CompanyResolved OnCompanyResolved;
            public delegate void CompanyResolved(string company);
        }
        /// <summary>
        /// this is the async version of resolveCompany. When the company name is found we execute a delegate.
        /// 
        /// </summary>
        /// <param name="pSmtpAddress"></param>
        /// <param name="func"></param>
        public static void ResolveCompanyAsync(SmtpAddress pSmtpAddress, CompanyResolveTask.CompanyResolved func)
        {
            if (pSmtpAddress == null)
            {
                return;
            }
            string existingResolved;
            // A cached host runs the callback at once on the caller's thread; otherwise the
            // callback runs later on a task thread.
            if (_companyHostToName.TryGetValue(pSmtpAddress.Host,out existingResolved))
            {
                func(existingResolved);
                return;
            }
            lock (_resolveTasks)
            {
                CompanyResolveTask pendingTask;
                if (!_resolveTasks.TryGetValue(pSmtpAddress.Host, out pendingTask))
                {
                    pendingTask = new CompanyResolveTask();
                    _resolveTasks.Add(pSmtpAddress.Host,pendingTask);
                    // The callback is attached before the task starts, so the task always finds
                    // it; the lock keeps the task from firing until then.
                    pendingTask.OnCompanyResolved += func;
                    StartTask(pSmtpAddress, pendingTask);
                }
                else
                    pendingTask.OnCompanyResolved += func;
            }

        }
    
        private static void StartTask(SmtpAddress pSmtpAddress,CompanyResolveTask pTask) {    
            Task.Factory.StartNew(() =>
                {
                    // The first handler is attached before the task starts.
                    if (pTask.OnCompanyResolved != null)
                    {
                        // Resolution runs outside the lock, so other callers can keep attaching
                        // handlers; the lock is taken only to fire the handlers and drop the
                        // entry.
                        string company = ResolveCompany(pSmtpAddress);
                        LogManager.This.Log("ResolveCompanyAsync {0} name = {1}", pSmtpAddress.Host, company);
                        lock (_resolveTasks)
                        {
                            pTask.OnCompanyResolved(company);
                            // Firing and removing happen in the same lock as attaching, so no
                            // handler can be attached to a task that has already fired. A caller
                            // arriving later finds the name map filled or starts a new task, which
                            // then hits the map.
                            _resolveTasks.Remove(pSmtpAddress.Host);
                        }
                    }
                });
        }

        public static string ResolveCompany(SmtpAddress pSmtpAddress) {
            if (pSmtpAddress == null)
            {
                return null;
            }
            string host = pSmtpAddress.Host;
            string companyName = "";
            string existingResolved;
            if (_companyHostToName.TryGetValue(host, out existingResolved))
            {
                companyName = existingResolved;
            }
            else
            {
                // Fallback order is WHOIS, then certificate, then the host, so a value is always
                // stored. For example, "acme.com" with no usable WHOIS or certificate name stores
                // and returns "acme.com".
                companyName = GetCompanyFromWhoisLookup(host);
                if (string.IsNullOrEmpty(companyName))
                    companyName = GetCompanyNameFromSSLCertificate(host);
                if (String.IsNullOrEmpty(companyName))
                    companyName = host;
                // The indexer overwrites what the certificate probe put in with TryAdd; for
                // example, an empty organization name is replaced by the host.
                _companyHostToName[host] = companyName;
                
            }
            return companyName;
        }

        private static string GetCompanyFromWhoisLookup(string pHost)
        {
            if (pHost == null)
            {
                return null;
            }
            String companyName = null;
            try
            {
                WhoisLookup lookup = new WhoisLookup();
                WhoisRecord record = lookup.Lookup(pHost);
                // A name is accepted only if it contains the host's leading labels (see
                // CompareCompany); the registrar is checked second, so it wins when both match.
                if (!string.IsNullOrEmpty(record.Registrant) && CompareCompany(record.Registrant, pHost))
                    companyName = record.Registrant;
                if (!string.IsNullOrEmpty(record.Registrar) && CompareCompany(record.Registrar, pHost))
                    companyName = record.Registrar;
                // Only the part before the first slash is kept, e.g. "Acme Corp/Legal Dept"
                // becomes "Acme Corp".
                if (!string.IsNullOrEmpty(companyName) && companyName.Contains('/'))
                    companyName = companyName.Split('/')[0];
            }
            catch (System.Exception ex)
            {
                LogManager.Log("Error while resolving company for {0}: {1}", pHost, ex);
            }

            return companyName;
        }

        private static string GetCompanyNameFromSSLCertificate(string pHost) {
            if (pHost == null) {
                return null;
            }

            string company;
            if (!_companyHostToName.TryGetValue(pHost, out company)) {
                // A fresh connection group gives this probe its own connection, so its certificate
                // can be read from the service point and the group closed in the finally block
                // without touching other requests.
                string networkConnectionGroupName = Guid.NewGuid().ToString();

                ServicePoint servicePoint = null;
                Uri uri = new Uri(string.Format(CertificateProbeUrl, pHost));
                using (TimeLogger t = new TimeLogger("GetCompanyNameFromSSLCertificate: " + uri.ToString())) {
                    try {
                        servicePoint = ServicePointManager.FindServicePoint(uri);

                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                        HttpHelper.SetRequestTimeout(request, 1000);
                        request.ConnectionGroupName = networkConnectionGroupName;

                        // The response body is never read, because only the handshake matters; an
                        // error status makes GetResponse throw, so no certificate is read then.
                        using (WebResponse response = request.GetResponse()) {
                        }

                        if (servicePoint.Certificate != null) {
                            company = ExtractCompanyFromLDAP(servicePoint.Certificate.Subject);
                            _companyHostToName.TryAdd(pHost, company);
                            LogManager.This.PostLog(null, null, LogSeverityType.Information, "Company: " + company);
                        }
                    } catch (Exception ex) {
                        LogManager.This.PostLog(null, null, LogSeverityType.Major,
                            "Error while retrieving contact company name from SSL certificate for host: " + pHost, ex);
                    } finally {
                        if (servicePoint != null) {
                            servicePoint.CloseConnectionGroup(networkConnectionGroupName);
                        }
                    }
                }
            }
            return company;
        }

        private static string ExtractCompanyFromLDAP(string pLdap) {
            // The first "O=" is used, and the value runs to the next comma or the end; spaces are
            // not trimmed, and a subject without "O=" gives an empty string.
            int pos = pLdap.IndexOf("O=");
            if (pos == -1) {
                return String.Empty;
            }
            int commaPos = pLdap.IndexOf(',', pos);
            if (commaPos == -1) {
                return pLdap.Substring(pos + "O=".Length);
            }
            return pLdap.Substring(pos + "O=".Length, commaPos - pos - "O=".Length);
        }

        private static bool CompareCompany(string pCompanyName, string pHost) {
            if (pCompanyName == null || pHost == null) {
                return false;
            }
            // Spaces are removed, both sides are lowercased and the host loses its last label. For
            // example, "Acme Corp" against "acme.com" compares "acmecorp" with "acme" and matches,
            // while "mail.acme.com" gives "mail.acme" and does not.
            string companyKey = pCompanyName.Replace(" ", "").ToLowerInvariant();
            string hostWithoutSuffix = pHost.Remove(pHost.LastIndexOf('.')).ToLowerInvariant();
            return companyKey.Contains(hostWithoutSuffix);
        }
    }
}
