/*
 * Collects headers for one request. Referer, User-Agent, Accept, wx-real-ip and Authorization go
 * to typed properties, and any other name goes to a lazily created NameValueCollection where a
 * repeated name replaces its value. Authorization is given a "Bearer " prefix unless the value
 * already contains "bearer" in any case. Cookies are held as a CookieCollection and turned into a
 * header string by a static helper. FormatHeader is an overridable hook that returns the same
 * instance unchanged here.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Zenvitor.CommUtilities.Services.Http
{
    /// <summary>
    /// http头部类(为配合其他模块，正常需要设置的字段定义成了公共字段）
    /// </summary>
    public class HttpHeaders : IHttpHeaders
    {
        /// <summary>
        /// Cookie集合
        /// </summary>
        internal System.Net.CookieCollection CookieCollection;
        /// <summary>
        /// 补充的额外Http头部
        /// </summary>
        private NameValueCollection additioanHeaders;
        /// <summary>
        /// HTTP的标题字段“Accept”用来指定客户端可接受的内容类型,‘accept:*/*’表示任何文件都可以接受
        /// </summary>
        public string Accept { get; set; }
        /// <summary>
        /// HTTP的标题字段“Referer”用来向服务器指出用户所申请或访问的文件/或URL地址的来源，
        /// 这个记录只是客户端发来的，如果服务器需要记录访问URL的来源，就要检验referer的值，
        /// Referer不一定是正确的，正确记录Referer需要浏览器的正确支持。
        /// </summary>
        public string Referer { get; set; }
        /// <summary>
        /// HTTP的标题字段“User-Agent”用来指出用户使用代理和操作系统信息
        /// </summary>
        public string UserAgent { get; set; }
        /// <summary>
        /// Cookie头部，为了外部模块使用状态维护
        /// </summary>
        public string Cookie { get; set; }
        /// <summary>
        /// Authorization，Bearer验证使用
        /// </summary>
        public string Authorization { get; private set; }

        /// <summary>
        /// 填写wx-real-ip
        /// </summary>
        public string RealIp { get; set; }
        /// <summary>
        /// 补充的额外Http头部
        /// </summary>
        public NameValueCollection AdditioanHeaders { get { return additioanHeaders; } }

        /// <summary>
        /// Names are matched after lower-casing and trimming, so " User-Agent " sets UserAgent. A
        /// null key or, for Authorization, a null value throws. Extra headers keep the key as
        /// given.
        /// </summary>
        public void Add(string key, string value)
        {
            if (key.ToLower().Trim() == "referer")
            {
                Referer = value; return;
            }
            if (key.ToLower().Trim() == "user-agent")
            {
                UserAgent = value; return;
            }
            if (key.ToLower().Trim() == "accept")
            {
                Accept = value; return;
            }
            if (key.ToLower().Trim() == "wx-real-ip")
            {
                RealIp = value; return;
            }
            if (key.ToLower().Trim() == "authorization")
            {
                // For example, "abc" becomes "Bearer abc", while "bearer abc" or "Bearer abc" is
                // stored unchanged. The check looks anywhere in the value, not just at its start.
                if (value.ToLower().Contains("bearer"))
                {
                    Authorization = value;
                }
                else
                {
                    Authorization = "Bearer " + value;
                }
                return;
            }
            // Until the first non-standard header is added, the collection is absent and
            // AdditioanHeaders returns null.
            if (additioanHeaders == null)
            {
                additioanHeaders = new System.Collections.Specialized.NameValueCollection();
            }
            // NameValueCollection compares keys without regard to case by default, so "X-Id"
            // replaces an earlier "x-id". The indexer set replaces all existing values for that
            // key.
            if (additioanHeaders[key] != null)
            {
                additioanHeaders[key] = value;
            }
            else {
                additioanHeaders.Add(key, value);
            }
        }

        /// <summary>
        /// Applies the same prefix rule as the Authorization branch of Add. A null value throws.
        /// </summary>
        public void SetBearAuthorization(string value)
        {
            if (value.ToLower().Contains("bearer"))
            {
                Authorization = value;
            }
            else
            {
                Authorization = "Bearer " + value;
            }
        }

        /// <summary>
        /// Returns the same instance unchanged. Subclasses can override it to adjust headers per
        /// URL, method, body or content type before a request.
        /// </summary>
        public virtual HttpHeaders FormatHeader(string url, HttpHelper.enumHttpMethod method, string postContent, string contenType)
        {
            return this;
        }
        /// <summary>
        /// Cookie序列化
        /// </summary>
        /// <param name="cookieCollection"></param>
        /// <returns></returns>
        public static string CookieCollectionToString(System.Net.CookieCollection cookieCollection)
        {
            // A null collection gives an empty string.
            if (cookieCollection != null)
            {
                List<string> cookieList = new List<string>();
                foreach (System.Net.Cookie c in cookieCollection)
                {
                    cookieList.Add(string.Format("{0}={1}", c.Name, c.Value));
                }
                // Pairs are joined with ";" and no space, and names and values are not encoded;
                // for example, cookies a=1 and b=2 give "a=1;b=2".
                return string.Join(";", cookieList.ToArray());
            }
            return string.Empty;
        }
    }
}
