/*
 * Hosts a page in a WebBrowser control and passes calls between it and the application in both
 * directions. Page scripts reach InvokeApp through ObjectForScripting; it parses their JSON
 * argument and hands it to the JsCallback delegate. The application pushes data to the page with
 * InvokeScript, which serializes it and calls the page's InvokeScript function on the UI thread.
 * CreateSink attaches a nested helper to the control's DWebBrowserEvents2 connection point so that
 * navigation failures reach NavigateError subscribers, and DetachSink disconnects it.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Newtonsoft.Json;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace Zenvitor.CommUtilities.XWebBrowserExtensibility
{
    #region XWebBrowser

    #region XWebBrowser
    /// <summary>
    /// COM visibility is required for the instance to serve as its own ObjectForScripting, which
    /// lets page script call window.external.InvokeApp.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class XWebBrowser : WebBrowser
    {
        #region XBrowserCallback

        /// <summary>
        /// Receives the action name and parsed arguments from InvokeApp; its return string goes
        /// back to the calling script.
        /// </summary>
        public delegate string XBrowserCallback(string action, JObject jobject);

        private XBrowserCallback _JsCallback;

        public XBrowserCallback JsCallback
        {
            get { return this._JsCallback; }
            set { this._JsCallback = value; }
        }
        #endregion
        #region 父窗体
        private Form _ContainerForm;
        public Form ContainerForm
        {
            get { return _ContainerForm; }
            set { _ContainerForm = value; }
        }
        #endregion

        private AxHost.ConnectionPointCookie cookie;
        private WebBrowser2EventHelper helper;
        private WebBrowserNavigateErrorEventHandler NavigateErrorEvent;
        private bool m_did_refresh;

        /// <summary>
        /// Both properties are reset first and then assigned from the arguments. With the
        /// parameterless constructor they stay null, so InvokeApp answers with an empty string.
        /// </summary>
        public XWebBrowser(XBrowserCallback jsCallback, Form container)
        {
            this.JsCallback = null;
            this.ContainerForm = null;
            //如果刷新不显示最新内容，设置为True
            m_did_refresh = false;

            this.AllowWebBrowserDrop = false;
            this.WebBrowserShortcutsEnabled = true;
            this.ScrollBarsEnabled = false;
            this.ObjectForScripting = this;
            this.Dock = DockStyle.Fill;
            this.BackColor = System.Drawing.Color.White;

            Utils.EnableInternetExplorerActiveScripting();
            this.ScriptErrorsSuppressed = true;
            this.IsWebBrowserContextMenuEnabled = false;
            JsCallback = jsCallback;
            ContainerForm = container;
        }
        public XWebBrowser()
            : this(null, null)
        {

        }

        /// <summary>
        /// Always returns an empty string, because the script call is queued with BeginInvoke and
        /// its result is discarded. Non-string values are serialized first, so new { id = 5 }
        /// becomes {"id":5}. Nothing is sent before the handle exists, and errors are logged.
        /// </summary>
        public string InvokeScript(Object obj)
        {
            try
            {
                //js传过来的参数会自动转换为js的内置类型，故需要先序列化为json格式的文本传回
                if (!(obj is string))
                {
                    obj = JsonConvert.SerializeObject(obj);
                }
                if (this.IsHandleCreated)
                {
                    this.BeginInvoke(new Func<Object>(() =>
                    {
                        if (this.Document != null) return this.Document.InvokeScript("InvokeScript", new string[] { Conversions.ToString(obj) });
                        else return string.Empty;
                    }));
                }
            }
            catch (Exception ex)
            {
                Logger.e(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// 调用当前程序的处理函数
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public string InvokeApp(string action, string obj)
        {
            // An empty argument, a missing one, a literal null, or text that does not parse as a
            // JSON object (such as [1]) becomes an empty JObject, so the callback always receives
            // an object. Example: action login with {"id":5} passes a JObject holding id 5.
            // Exceptions from the callback are logged and yield an empty string.
            string result;
            try
            {
                if (this.JsCallback != null)
                {
                    object parsedObj = null;
                    try
                    {
                        if (string.IsNullOrEmpty(obj) || string.CompareOrdinal(obj, "null") == 0)
                        {
                            parsedObj = new JObject();
                        }
                        else
                        {
                            parsedObj = JObject.Parse(obj);
                        }
                    }
                    catch (Exception)
                    {
                        parsedObj = new JObject();
                    }
                    result = JsCallback(action, (JObject)parsedObj);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.e(ex);
            }
            result = string.Empty;
            return result;
        }

        #region ConnectContainer
        /// <summary>
        /// After the base sink is created, the helper is connected to the ActiveX instance's
        /// DWebBrowserEvents2 connection point, and the cookie keeps that link for DetachSink.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void CreateSink()
        {
            // Call the base class implementation
            base.CreateSink();
            // Create an instance of the Helper Class to use as the Event Sink
            this.helper = new WebBrowser2EventHelper(this);
            // Connect the helper to the event connection point of the ActiveX instance
            this.cookie = new AxHost.ConnectionPointCookie
                           (this.ActiveXInstance, this.helper, typeof(DWebBrowserEvents2));
        }
        /// <summary>
        /// Disconnects before the base sink is detached; the null check and reset make a second
        /// call do nothing.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]

        protected override void DetachSink()
        {
            if (null != this.cookie)
            {
                this.cookie.Disconnect();
                this.cookie = (null);
            }
            base.DetachSink();
        }
        #endregion

        #region NavigateError

        public event WebBrowserNavigateErrorEventHandler NavigateError
        {
            // Retries whenever another thread swapped the delegate between the read and
            // CompareExchange.
            add
            {
                // Note that Combine() creates a new multicast delegate. Hence this will
                // be thread-safe since CompareExchange() is atomic.
                WebBrowserNavigateErrorEventHandler handler2, handler = this.NavigateErrorEvent;
                do
                {
                    handler2 = handler;
                    WebBrowserNavigateErrorEventHandler combined = (WebBrowserNavigateErrorEventHandler)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.NavigateErrorEvent, combined, handler2);
                } while (handler != handler2);
            }
            remove
            {
                // Note that Remove() creates a new multicast delegate. Hence this will
                // be thread-safe since CompareExchange() is atomic.
                WebBrowserNavigateErrorEventHandler handler2, handler = this.NavigateErrorEvent;
                do
                {
                    handler2 = handler;
                    WebBrowserNavigateErrorEventHandler remaining = (WebBrowserNavigateErrorEventHandler)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.NavigateErrorEvent, remaining, handler2);
                } while (handler != handler2);
            }
        }

        /// <summary>
        /// The local copy keeps the call valid if the last handler is removed between the null
        /// check and the call.
        /// </summary>
        protected virtual void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            WebBrowserNavigateErrorEventHandler handler = this.NavigateErrorEvent;
            if (handler != null)
                handler(this, e);

        }

        /// <summary>
        /// Receives DWebBrowserEvents2 calls from the control and forwards navigation errors to its
        /// owner.
        /// </summary>
        private class WebBrowser2EventHelper :
            StandardOleMarshalObject,
            DWebBrowserEvents2
        {
            private XWebBrowser parent;
            public WebBrowser2EventHelper(XWebBrowser parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// The COM variants become URL and frame strings and an integer status code. The ref
            /// cancel value is only read into the event arguments and never written back.
            /// </summary>
            public void NavigateError(object pDisp, ref object URL, ref object frame, ref object statusCode, ref bool cancel)
            {
                parent.OnNavigateError(new WebBrowserNavigateErrorEventArgs(Conversions.ToString(URL), Conversions.ToString(frame),
                     Conversions.ToInteger(statusCode), cancel));
            }
        }
        #endregion
    }
    #endregion

    #endregion
}
