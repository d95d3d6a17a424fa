/*
 * Extends WebClient so each request gets an Accept-Language header and a timeout given in seconds,
 * and callers can see the first request made and the latest response. Response headers are
 * announced through ResponseHeadersReceived before the response is returned. An exception caught
 * while getting a response is substituted into DownloadFileCompleted. Progress events pass on only
 * when the percentage changes.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Zenvitor.CommUtilities
{
	public class XWebClient : WebClient
	{
		public delegate void ResponseHeadersReceivedEventHandler(object sender, WebResponse e);

		public event ResponseHeadersReceivedEventHandler ResponseHeadersReceived;

		private WebRequest _WebRequest;

		private WebResponse _WebResponse;

		private Exception m_exception;

		private int m_timeout;

		private int download_percent;

		private int upload_percent;

		public WebRequest WebRequest => _WebRequest;

		public WebResponse WebResponse => _WebResponse;

		public XWebClient()
		{
			m_exception = null;
			// The -1 start lets the first progress report, even 0%, through; these values are not
			// reset between operations.
			download_percent = -1;
			upload_percent = -1;
			m_timeout = 30;
		}

		public XWebClient(int TimeOut)
		{
			m_exception = null;
			download_percent = -1;
			upload_percent = -1;
			m_timeout = TimeOut;
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			WebRequest webRequest = base.GetWebRequest(address);
			// Cleared per request so an error from an earlier request does not reach this one's
			// completion.
			m_exception = null;
			webRequest.Headers.Add(Utils.GetHttpAcceptLanguage(true));
			// Timeout is in seconds here but milliseconds on WebRequest: the default 30 becomes
			// 30000.
			webRequest.Timeout = m_timeout * 1000;
			// Only the first request made by this client is kept; later requests do not replace
			// it.
			if (_WebRequest == null)
			{
				_WebRequest = webRequest;
			}
			return webRequest;
		}

		protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
		{
			try
			{
				_WebResponse = base.GetWebResponse(request, result);
				if (this.ResponseHeadersReceived != null)
				{
					this.ResponseHeadersReceived(this, _WebResponse);
				}
				return _WebResponse;
			}
			catch (Exception ex)
			{
				// Stored for OnDownloadFileCompleted to report, then rethrown so WebClient still
				// sees the failure.
				m_exception = ex;
				throw;
			}
		}

		protected override WebResponse GetWebResponse(WebRequest request)
		{
			try
			{
				_WebResponse = base.GetWebResponse(request);
				if (this.ResponseHeadersReceived != null)
				{
					this.ResponseHeadersReceived(this, _WebResponse);
				}
				return _WebResponse;
			}
			catch (Exception ex)
			{
				m_exception = ex;
				throw;
			}
		}

		protected override void OnDownloadFileCompleted(AsyncCompletedEventArgs e)
		{
			if (m_exception != null)
			{
				// New args swap in the captured exception while keeping the cancel flag and user
				// state.
				base.OnDownloadFileCompleted(new AsyncCompletedEventArgs(m_exception, e.Cancelled, e.UserState));
			}
			else
			{
				base.OnDownloadFileCompleted(e);
			}
		}

		protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
		{
			if (e.ProgressPercentage != download_percent)
			{
				download_percent = e.ProgressPercentage;
				base.OnDownloadProgressChanged(e);
			}
		}

		protected override void OnUploadProgressChanged(UploadProgressChangedEventArgs e)
		{
			if (e.ProgressPercentage != upload_percent)
			{
				upload_percent = e.ProgressPercentage;
				base.OnUploadProgressChanged(e);
			}
		}

		public void CancelAsyncWithoutException()
		{
			try
			{
				// Any exception from CancelAsync is discarded.
				CancelAsync();
			}
			catch (Exception)
			{
			}
		}
	}
}
