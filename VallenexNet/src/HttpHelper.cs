/*
 * Issues web requests with a timeout and passes the response to a caller-supplied handler. Every
 * failure other than a null query becomes a logged warning and a default result. Request<T> checks
 * the URL, configures the request through SetRequestTimeout, starts the asynchronous response and
 * chains the handler onto it, then waits on both tasks within time bounds. The string overload
 * supplies ReadResponseStreamAndClose as the handler; it returns the body and closes the response
 * even when reading fails. SetRequestTimeout also raises the per-host connection limit, which is
 * shared by later requests to that host.
 */
namespace Vallenex.Net
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;

    using Vallenex.Core;

    using Bratatra.Framework.Core.Log.Interface;

    /// <summary>
    /// Helper for HTTP requests, POSTs and similar server interactions
    /// </summary>
    public class HttpHelper
    {
        public const string FavoriteIconFileName = "favicon.ico";
        private const int ReadBufferCapacity = 8192;
        /// <summary>
        /// Milliseconds, used both as WebRequest.Timeout and as the task wait bound.
        /// </summary>
        public const int DefaultRequestTimeout = 5000;
        /// <summary>
        /// Floor for a host's ServicePoint connection limit; lower limits are raised to this value
        /// and higher ones are left alone.
        /// </summary>
        private const int ConnectionLimit = 10;

        public static T Request<T>(string pQuery, int pTimeout, Func<Task<System.Net.WebResponse>, T> pResponseHandler)
        {
            if (pQuery == null)
            {
                throw new ArgumentNullException("pQuery", "HTTP query is invalid");
            }

            T result = default(T);

            try
            {
                try
                {
                    // Check if the URL is valid or not
                    new Uri(pQuery);

                    using (var timeLogger = new TimeLogger("Web request: " + pQuery, 0))
                    {
                        Task<T> outputTask = null;
                        var request = WebRequest.Create(pQuery);
                        SetRequestTimeout(request, pTimeout);

                        var getResponseTask = request.GetReponseAsync();
                        // The handler runs only if the response task finished successfully, so it
                        // can read that task's Result without a fault check.
                        outputTask = getResponseTask.ContinueWith(pResponseHandler, TaskContinuationOptions.OnlyOnRanToCompletion);

                        // The timer measures the response wait, and the handler gets whatever time
                        // remains but never less than half the timeout: with 5000 ms and a
                        // response taking 4000 ms, the handler may take max(2500, 1000) = 2500 ms,
                        // so a full call can run up to about 1.5 times pTimeout.
                        var operationTimer = new Stopwatch();
                        operationTimer.Start();
                        
                        // Issue a timeout exception if not completed in a certain time
                        if (!getResponseTask.Wait(pTimeout) ||
                            !outputTask.Wait(Math.Max(pTimeout/2, pTimeout - (int) operationTimer.ElapsedMilliseconds)))
                        {
                            throw new WebException("Web request timed out", WebExceptionStatus.Timeout);
                        }

                        if (outputTask.IsFaulted)
                        {
                            throw outputTask.Exception;
                        }

                        if (outputTask.IsCanceled)
                        {
                            LogManager.This.PostLog(typeof(HttpHelper), null, LogSeverityType.Debug,
                                "Web request did not complete: " + pQuery);
                        }
                        else
                        {
                            result = outputTask.Result;
                        }
                    }
                }
                catch (AggregateException aggEx)
                {
                    // Unwrapping lets the WebException handler log the request status; other
                    // aggregates are rethrown and logged by the general handler.
                    if (aggEx.InnerException is WebException)
                    {
                        throw aggEx.InnerException;
                    }

                    throw;
                }
            }
            catch (WebException webException)
            {
                LogManager.This.PostLog(typeof(HttpHelper), null, LogSeverityType.Warning, string.Format(
                    "Request '{0}' failed with status: '{1}', {2}", pQuery, webException.Status, webException.Message));
            }
            catch (Exception exception)
            {
                LogManager.This.PostLog(typeof(HttpHelper), null, LogSeverityType.Warning,
                    "HTTP request failed: " + pQuery, exception);
            }

            return result;
        }

        public static string Request(string pQuery, int pTimeout = DefaultRequestTimeout)
        {
            // Exceptions thrown inside the handler fault the output task, so they end up logged by
            // Request<T>, and this overload returns null.
            return Request(pQuery, pTimeout, pGetResponseTask => ReadResponseStreamAndClose(pGetResponseTask.Result, pQuery));
        }

        private static string ReadResponseStreamAndClose(WebResponse pResponse, string pQuery)
        {
            var httpResponse = pResponse as HttpWebResponse;
            try
            {
                // Only HTTP responses are checked; a non-OK status is turned into an exception
                // instead of returning its body.
                if (httpResponse != null && httpResponse.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(string.Format(
                        "HTTP request failed: {0}, code: {1}, {2}",
                        pQuery, 
                        httpResponse.StatusCode, 
                        httpResponse.StatusDescription));
                }

                using (var sr = new StreamReader(pResponse.GetResponseStream()))
                {
                    return sr.ReadToEnd();
                }
            }
            finally
            {
                try
                {
                    // Runs whether reading succeeded or threw, and a failed close is only logged
                    // so it does not replace the body or the original exception.
                    pResponse.Close();
                }
                catch (Exception ex)
                {
                    LogManager.This.PostLog(pResponse, null, LogSeverityType.Error, "Failed to close HTTP response", ex);
                }
            }
        }

        /// <summary>
        /// Sets the request timeout and raises the connection limit per website above the default restriction of (host:2)
        /// </summary>
        public static void SetRequestTimeout(WebRequest pWebRequest, int pTimeout = DefaultRequestTimeout)
        {
            pWebRequest.Timeout = pTimeout;
            // The ServicePoint is shared per host, so raising its limit applies to every later
            // request to that host in the process, not just this one: a limit of 2 becomes 10,
            // while 20 stays 20.
            var sp = ServicePointManager.FindServicePoint(pWebRequest.RequestUri);

            if (sp != null && sp.ConnectionLimit < ConnectionLimit)
            {
                LogManager.This.PostLog(typeof(HttpHelper), null, LogSeverityType.Warning, 
                    string.Format("Increased connection limit from {0} to {1} for ServicePoint {2}", 
                        sp.ConnectionLimit, ConnectionLimit, sp.ConnectionName));

                sp.ConnectionLimit = ConnectionLimit;
            }
        }
    }
}
