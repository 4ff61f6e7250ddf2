/*
 * Creates the license service client and wraps each service call in a ScheduledTask. Each task's
 * delegate runs the call through RemoteInvoke, which sorts any exception into a ServiceResult and
 * returns an Action that passes the outcome to the caller's callback. LicenseChecker and
 * RemoteConfigUpdater use these tasks and schedule further ones from their callbacks.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Collections.Generic;
using System.Net.Security;
using BelvoNor.LicenseService;
using BelvoNor.Oom.License;

namespace BelvoNor.Oom
{
    public class LicenseTaskFactory : IDisposable
    {
        //Members

        private readonly LicenseServiceClient _client;
        /// <summary>
        /// A zero delay, used by the overloads that take no delay.
        /// </summary>
        private static readonly TimeSpan NullTimeSpan = TimeSpan.FromTicks(0);

        //Constructors

        public LicenseTaskFactory()
        {
            // If the client cannot be built, the error is logged and _client stays null; DoCheck
            // then returns NullResult and DoRequestUrls an empty dictionary without calling out.
            try
            {
                if (ZoominSettings.UseStaging)
                {
                    var licenseHost = new Uri(ZoominSettings.LicenseServer).Host;
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                        sslPolicyErrors == SslPolicyErrors.None || IsRequestToHost(sender, licenseHost);
                }
            
                // Transport security for an https address; a plain http address (a local server) gets none.
                var ws2007HttpBinding = new BasicHttpBinding(new Uri(ZoominSettings.LicenseServer).Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                var addr = new EndpointAddress(ZoominSettings.LicenseServer);
                _client = new LicenseServiceClient(ws2007HttpBinding, addr);
            }
            catch (Exception e)
            {
                Bratatra.Framework.Core.Log.Interface.LogManager.Log(Bratatra.Framework.Core.Log.Interface.LogSeverityType.Error,
                                 "Failed to create the license service client with url " + ZoominSettings.LicenseServer + "[" +
                                 e.Message + "]");
            }
        }

        //Methods
        public void Dispose()
        {
            // Closes the client only if the constructor managed to create it.
            if (_client != null)
            {
                _client.Close();
            }
        }

        public ScheduledTask RequestUrls(Action<ServiceResult, Dictionary<string, string>> cb)
        {
            return RequestUrls(cb, NullTimeSpan);
        }

        /// <summary>
        /// The task is named "UpdateUrls" and starts after the given delay; the callback receives
        /// the name-to-URL dictionary.
        /// </summary>
        public ScheduledTask RequestUrls(Action<ServiceResult, Dictionary<string, string>> cb, TimeSpan delay)
        {
            return new ScheduledTask("UpdateUrls", delegate
                {
                    return RemoteInvoke(() => DoRequestUrls(), cb);
                }, delay);
        }

        /// <summary>
        /// Passes false for account creation, and has no delay overload.
        /// </summary>
        public ScheduledTask Authenticate(string email, string password, Action<ServiceResult, OperationResult> cb)
        {
            return new ScheduledTask("Authentication", delegate
            {
                return RemoteInvoke(() => DoCheck(email, password, false), cb);
            });
        }

        public ScheduledTask CreateAccount(string email, string password, Action<ServiceResult, OperationResult> cb)
        {
            return CreateAccount(email, password, cb, NullTimeSpan);
        }

        /// <summary>
        /// Passes true for account creation; LicenseChecker uses this for its periodic checks.
        /// </summary>
        public ScheduledTask CreateAccount(string email, string password, Action<ServiceResult, OperationResult> cb, TimeSpan delay)
        {
            return new ScheduledTask("License Check (may create account)", delegate
            {
                return RemoteInvoke(() => DoCheck(email, password, true), cb);
            }, delay);
        }

        private static bool IsRequestToHost(object sender, string host)
        {
            var request = sender as HttpWebRequest;
            return request != null && string.Equals(request.RequestUri.Host, host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The remote call runs at once; the callback is not invoked here but wrapped in the
        /// returned Action together with the outcome.
        /// </summary>
        private Action RemoteInvoke<TReturn>(Func<TReturn> action, Action<ServiceResult, TReturn> cb)
            where TReturn : class
        {
            var serviceResult = ServiceResult.Available;
            TReturn result = default(TReturn);
            try
            {
                result = action();
            }
            catch (Exception e)
            {
                // In WCF, ChannelTerminatedException, EndpointNotFoundException and
                // ServerTooBusyException all derive from CommunicationException. Communication
                // failures and timeouts therefore mean Unavailable, and any other exception,
                // including those thrown by DoCheck and DoRequestUrls, means Broken.
                if (e is ChannelTerminatedException || e is EndpointNotFoundException ||
                    e is ServerTooBusyException || e is CommunicationException ||
                    e is TimeoutException)
                {
                    serviceResult = ServiceResult.Unavailable;
                }
                else
                {
                    serviceResult = ServiceResult.Broken;
                }
            }
            // After an exception, result is still null, so callbacks must read it only when the
            // result is Available.
            return () => cb(serviceResult, result);
        }

        /// <summary>
        /// Sends the version, the credentials and the account-creation flag in a single Check
        /// request.
        /// </summary>
        private OperationResult DoCheck(string email, string password, bool tryCreateAccount)
        {
            OperationResult result = NullResult;
            if (_client != null)
            {
                result = _client.Check(Version, email, password, tryCreateAccount);
                // Turning these codes into an exception makes RemoteInvoke report Broken instead
                // of Available.
                if (result.RCode == OperationResult.ResultCode.UnhandledError ||
                    result.RCode == OperationResult.ResultCode.RestrictedMethod)
                {
                    throw new Exception("LicenseTaskFactory.DoAuthenticate: Broken.");
                }
            }
            return result;
        }

        private Dictionary<string, string> DoRequestUrls()
        {
            Dictionary<string, string> result;
            if (_client != null)
            {
                result = _client.RequestUrls(Version);
                // A null reply is turned into an exception, so it reaches the callback as Broken.
                if (result == null)
                {
                    throw new Exception("LicenseTaskFactory.DoRequestUrls: Unhandled");
                }
            }
            else
            {
                result = new Dictionary<string, string>();
            }
            return result;
        }

        //Properties

        private OperationResult NullResult
        {
            // Each read builds a new result: UnhandledError with an Invalid license and a default
            // end date.
            get
            {
                return new OperationResult()
                {
                    RCode = OperationResult.ResultCode.UnhandledError,
                    EndDate = new DateTime(),
                    LicenseType = LicenseType.Invalid
                };
            }
        }

        /// <summary>
        /// Sent with every Check and RequestUrls call.
        /// </summary>
        private string Version
        {
            get
            {
                return "3.5.313";
            }
        }
    }
}
