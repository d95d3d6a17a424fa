/*
 * Declares the pieces a browser host needs to handle navigation failures. There is an
 * IDispatch-based COM event interface whose only member is NavigateError, an EventArgs class
 * carrying the URL, frame, status code and cancel flag, a matching delegate type, and an enum
 * naming the status codes. The enum covers the HTTP 4xx and 5xx statuses and the INET_E_ failure
 * codes that StatusCode can hold.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// The browser control's COM event interface; only NavigateError is handled.
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
        /// <summary>
        /// Because the interface is dispatch-based, COM picks this method by its DispId, not by its
        /// name or position. The cancel parameter is In and Out, so a value written to it is passed
        /// back to the caller.
        /// </summary>
        [DispId(271)]
        void NavigateError(
            [In, MarshalAs(UnmanagedType.IDispatch)] object pDisp,
            [In] ref object URL, [In] ref object frame,
            [In] ref object statusCode, [In, Out] ref bool cancel);
    }

    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);

    /// <summary>
    /// Every field is set through the constructor, and all four properties can be changed
    /// afterwards. Cancel starts with whatever value the constructor received.
    /// </summary>
    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        private string m_url;
        private string m_frame;
        private int m_statusCode;
        private bool m_cancel;

        public WebBrowserNavigateErrorEventArgs(string url, string frame, int statusCode, bool cancel)
        {
            m_url = url;
            m_frame = frame;
            m_statusCode = statusCode;
            m_cancel = cancel;
        }

        public string Url
        {
            get { return m_url; }
            set { m_url = value; }
        }

        public string Frame
        {
            get { return m_frame; }
            set { m_frame = value; }
        }

        public int StatusCode
        {
            get { return m_statusCode; }
            set { m_statusCode = value; }
        }

        public bool Cancel
        {
            get { return m_cancel; }
            set { m_cancel = value; }
        }
    }

    /// <summary>
    /// The status codes that NavigateError reports: HTTP codes and the INET_E_ codes.
    /// </summary>
    public enum ErrorStatusCodes
    {
        HTTP_STATUS_BAD_REQUEST = 400,
        HTTP_STATUS_DENIED = 401,
        HTTP_STATUS_PAYMENT_REQ = 402,
        HTTP_STATUS_FORBIDDEN = 403,
        HTTP_STATUS_NOT_FOUND = 404,
        HTTP_STATUS_BAD_METHOD = 405,
        HTTP_STATUS_NONE_ACCEPTABLE = 406,
        HTTP_STATUS_PROXY_AUTH_REQ = 407,
        HTTP_STATUS_REQUEST_TIMEOUT = 408,
        HTTP_STATUS_CONFLICT = 409,
        HTTP_STATUS_GONE = 410,
        HTTP_STATUS_LENGTH_REQUIRED = 411,
        HTTP_STATUS_PRECOND_FAILED = 412,
        HTTP_STATUS_REQUEST_TOO_LARGE = 413,
        HTTP_STATUS_URI_TOO_LONG = 414,
        HTTP_STATUS_UNSUPPORTED_MEDIA = 415,
        HTTP_STATUS_RETRY_WITH = 449,
        HTTP_STATUS_SERVER_ERROR = 500,
        HTTP_STATUS_NOT_SUPPORTED = 501,
        HTTP_STATUS_BAD_GATEWAY = 502,
        HTTP_STATUS_SERVICE_UNAVAIL = 503,
        HTTP_STATUS_GATEWAY_TIMEOUT = 504,
        HTTP_STATUS_VERSION_NOT_SUP = 505,
        /// <summary>
        /// 0x800C0002 is larger than int.MaxValue, so unchecked casting stores it as the negative
        /// int -2146697214. This lets every member share an int base with StatusCode.
        /// </summary>
        INET_E_INVALID_URL = unchecked((int)0x800C0002),
        INET_E_NO_SESSION = unchecked((int)0x800C0003),
        INET_E_CANNOT_CONNECT = unchecked((int)0x800C0004),
        INET_E_RESOURCE_NOT_FOUND = unchecked((int)0x800C0005),
        INET_E_OBJECT_NOT_FOUND = unchecked((int)0x800C0006),
        INET_E_DATA_NOT_AVAILABLE = unchecked((int)0x800C0007),
        INET_E_DOWNLOAD_FAILURE = unchecked((int)0x800C0008),
        INET_E_AUTHENTICATION_REQUIRED = unchecked((int)0x800C0009),
        INET_E_NO_VALID_MEDIA = unchecked((int)0x800C000A),
        INET_E_CONNECTION_TIMEOUT = unchecked((int)0x800C000B),
        INET_E_INVALID_REQUEST = unchecked((int)0x800C000C),
        INET_E_UNKNOWN_PROTOCOL = unchecked((int)0x800C000D),
        INET_E_SECURITY_PROBLEM = unchecked((int)0x800C000E),
        INET_E_CANNOT_LOAD_DATA = unchecked((int)0x800C000F),
        INET_E_CANNOT_INSTANTIATE_OBJECT = unchecked((int)0x800C0010),
        INET_E_REDIRECT_FAILED = unchecked((int)0x800C0014),
        INET_E_REDIRECT_TO_DIR = unchecked((int)0x800C0015),
        INET_E_CANNOT_LOCK_REQUEST = unchecked((int)0x800C0016),
        INET_E_USE_EXTENDED_BINDING = unchecked((int)0x800C0017),
        INET_E_TERMINATED_BIND = unchecked((int)0x800C0018),
        INET_E_INVALID_CERTIFICATE = unchecked((int)0x800C0019),
        INET_E_CODE_DOWNLOAD_DECLINED = unchecked((int)0x800C0100),
        INET_E_RESULT_DISPATCHED = unchecked((int)0x800C0200),
        INET_E_CANNOT_REPLACE_SFP_FILE = unchecked((int)0x800C0300),
        INET_E_CODE_INSTALL_BLOCKED_BY_HASH_POLICY = unchecked((int)0x800C0500),
        INET_E_CODE_INSTALL_SUPPRESSED = unchecked((int)0x800C0400)
    }
}
