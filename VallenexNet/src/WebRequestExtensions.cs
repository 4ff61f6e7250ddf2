namespace Vallenex.Net
{
    using System;
    using System.Net;
    using System.Threading.Tasks;

    public static class WebRequestExtensions
    {
        /// <summary>
        /// Use when Awaiting: WebResponse r = await request.GetResponseAsync();
        /// </summary>
        public static Task<WebResponse> GetReponseAsync(this WebRequest pRequest)
        {
            // Wraps the begin/end response pair as a task; a failed request shows up as a faulted
            // task, not a thrown exception.
            return Task.Factory.FromAsync(pRequest.BeginGetResponse, pRequest.EndGetResponse, null);
        }
    }
}
