using System;
using System.IO;
using System.Net;

namespace Zenvitor.CommUtilities.Services.Http
{
    public interface IHttpHeaders
    {
    }

    public interface IHttpResult
    {
    }

    internal static class Extensions
    {
        /// <summary>
        /// Opens the request stream, aborting the request when it does not open within the time.
        /// </summary>
        public static Stream GetRequestStreamWithTimeout(HttpWebRequest request, int milliseconds)
        {
            IAsyncResult asyncResult = request.BeginGetRequestStream(null, null);
            if (!asyncResult.AsyncWaitHandle.WaitOne(milliseconds))
            {
                request.Abort();
                throw new WebException("The request stream did not open in time.", WebExceptionStatus.Timeout);
            }
            return request.EndGetRequestStream(asyncResult);
        }
    }
}
