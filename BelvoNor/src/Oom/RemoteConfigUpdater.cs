/*
 * Periodically fetches named URLs from the license service and copies the ones it recognizes into
 * ZoominSettings. Start asks at once; each answer, successful or not, schedules the next request
 * after UrlsCheckPeriod, and Stop cancels the pending request.
 */
using System.Security.Cryptography.X509Certificates;
using BelvoNor.Oom.License;

namespace BelvoNor.Oom
{
    public class RemoteConfigUpdater
    {
        private readonly ThisAddIn _addin;
        private readonly LicenseTaskFactory _licenseTaskFactory;
        private ScheduledTask _task;
        
        public RemoteConfigUpdater(ThisAddIn addin, LicenseTaskFactory licenseTaskFactory)
        {
            _addin = addin;
            _licenseTaskFactory = licenseTaskFactory;
        }

        public void Start()
        {
            // Runs immediately; OnUrlUpdate then keeps the cycle going.
            _task = _licenseTaskFactory.RequestUrls(OnUrlUpdate);
        }

        public void Stop()
        {
            if (_task != null)
            {
                _task.Cancel();
            }
        }

        /// <summary>
        /// Each recognized key found in the reply overwrites its setting; a missing key leaves the
        /// setting as it was.
        /// </summary>
        private void OnUrlUpdate(ServiceResult serviceResult, System.Collections.Generic.Dictionary<string, string> urls)
        {
            // When the service was not reached, urls is null, so it is read only on success.
            if (serviceResult == ServiceResult.Available)
            {
                string url;
                if (urls.TryGetValue("PurchaseUrl", out url))
                {
                    ZoominSettings.PurchaseUrl = url;
                }
                if (urls.TryGetValue("ForgotPasswordUrl", out url))
                {
                    ZoominSettings.ForgotPasswordUrl = url;
                }
                if (urls.TryGetValue("ZoominCentral", out url))
                {
                    ZoominSettings.ZoominCentralUrl = url;
                }
                if (urls.TryGetValue("SubscriptionExpiredUrl", out url))
                {
                    ZoominSettings.SubscriptionExpiredUrl = url;
                }
            }
            // Runs after every answer, so a failed request is retried after the same period as a
            // successful one.
            _task = _licenseTaskFactory.RequestUrls(OnUrlUpdate, ZoominSettings.UrlsCheckPeriod);
        }
    }
}
