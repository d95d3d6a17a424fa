/*
 * Adds a two-way bridge between web pages and the app to the Windows Forms `WebBrowser`. The page
 * calls `InvokeApp` through `ObjectForScripting`, and the app answers through the supplied
 * callback. The app pushes data to the page with `InvokeScript`. `CreateSink` connects to the
 * ActiveX `DWebBrowserEvents2` events so that navigation failures reach `OnNavigateError`.
 * `OnNavigateError` raises `NavigateError`, and the constructor's handler for that event replaces
 * the page with a bundled error page.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Web.UI;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace Zenvitor.CommUtilities.Passport
{
    /// <summary>
    /// `ComVisible` is needed because `ObjectForScripting` is set to this instance, and the page's
    /// script can only reach COM-visible objects.
    /// </summary>
    [ComVisible(true)]
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public class XWebBrowser : WebBrowser
    {
        /// <summary>
        /// Receives the action name and its parsed JSON arguments from the page. The returned
        /// object is turned into a string before it goes back to script.
        /// </summary>
        public delegate object XBrowserCallback(string action, JObject jobject);

        public XBrowserCallback Callback
        {
            get { return _Callback; }
            set { _Callback = value; }
        }

        private XWebBrowser.XBrowserCallback _Callback;

        public Form ContainerForm
        {
            get { return _ContainerForm; }
            set { _ContainerForm = value; }
        }

        private Form _ContainerForm;

        /// <summary>
        /// `Callback` is cleared first and assigned only at the end, so a callback supplied here
        /// applies after all other setup has finished.
        /// </summary>
        public XWebBrowser(XBrowserCallback callback, Form container)
        {
            Callback = null;
            ContainerForm = null;

            //no drop files
            AllowWebBrowserDrop = false;

            WebBrowserShortcutsEnabled = true;

            ScrollBarsEnabled = true;

            //let js call winform interface
            ObjectForScripting = this;

            //full size
            Dock = DockStyle.Fill;

            //default background
            BackColor = Color.White;

            //enable modern browser
            Utils.EnableInternetExplorerActiveScripting();

            //no javascript error
            ScriptErrorsSuppressed = true;

            //no default context menu
            IsWebBrowserContextMenuEnabled = false;

            // On a navigation failure, the handler loads the bundled error template and fills its
            // title and details placeholders. It then sets the HTML on the sender. The details
            // text shows the numeric status code next to its `ErrorStatusCodes` name. A code with
            // no named member prints as the number again.
            NavigateError += (ss, ee) =>
            {
                var html = Utils.GetStringFromStream(Utils.GetResource("passport_network_error.html"));
                html = html.Replace("{error-title}", "Unable to connect to remote server");
                html = html.Replace("{error-details}", String.Format("Error code: {0} ({1})", ee.StatusCode, ((ErrorStatusCodes)ee.StatusCode).ToString()));
                NewLateBinding.LateSet(ss, null, "DocumentText", new object[] { html }, null, null);
            };
            this.Callback = callback;
            this.ContainerForm = container;

            return;
        }

        public XWebBrowser() : this(null, null)
        {
        }

        /// <summary>
        /// Non-string arguments are serialized to JSON, so the page always receives a single
        /// string. The call is queued on the UI thread with `BeginInvoke` and is not awaited. The
        /// page function's result is therefore never seen, and this method always returns an empty
        /// string. Nothing is sent if the control has no handle yet. Nothing is sent if no document
        /// is loaded when the queued call runs.
        /// </summary>
        public object InvokeScript(object obj)
        {
            try
            {
                if (!(obj is string))
                {
                    obj = JsonConvert.SerializeObject(obj);
                }

                if (this.IsHandleCreated)
                {
                    this.BeginInvoke(
                        new Func<object>(() =>
                            {
                                if (Document != null)
                                {
                                    return Document.InvokeScript("InvokeScript", new string[] { Conversions.ToString(obj) });
                                }
                                else
                                {
                                    return string.Empty;
                                }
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
        /// Called from page script. Empty text, the literal "null" and JSON that fails to parse all
        /// become an empty `JObject`, so the callback always receives an object. With no callback
        /// set, or when the callback throws, the method returns an empty string, and a thrown
        /// exception is logged.
        /// </summary>
        public string InvokeApp(string action, string obj)
        {
            try
            {
                if (Callback != null)
                {
                    JObject jobject = null;

                    try
                    {
                        if (string.IsNullOrEmpty(obj) || obj == "null")
                        {
                            jobject = new JObject();
                        }
                        else
                        {
                            jobject = JObject.Parse(obj);
                        }
                    }
                    catch (Exception)
                    {
                        jobject = new JObject();
                    }

                    return Conversions.ToString(this.Callback.Invoke(action, jobject));
                }
            }
            catch (Exception ex)
            {
                Logger.e(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// After the base sink is created, the helper is advised on the ActiveX connection point.
        /// This is what delivers `NavigateError`, which the managed `WebBrowser` does not expose.
        /// </summary>
        [PermissionSetAttribute(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void CreateSink()
        {
            base.CreateSink();
            helper = new WebBrowser2EventHelper(this);
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, helper, typeof(DWebBrowserEvents2));
        }

        /// <summary>
        /// Disconnects the cookie before the base tears down the sink, so no event arrives at a
        /// browser that is being detached.
        /// </summary>
        [PermissionSetAttribute(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void DetachSink()
        {
            if (cookie != null)
            {
                cookie.Disconnect();
                cookie = null;
            }
            base.DetachSink();
        }
        private AxHost.ConnectionPointCookie cookie;
        private WebBrowser2EventHelper helper;

        /// <summary>
        /// Receives the COM event and converts its by-ref `object` arguments to a string URL, a
        /// string frame and an integer status code before it forwards them to the parent.
        /// </summary>
        private class WebBrowser2EventHelper : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private XWebBrowser parent;

            public WebBrowser2EventHelper(XWebBrowser parent)
            {
                this.parent = parent;
            }

            public void NavigateError(object pDisp, ref object URL, ref object frame, ref object statusCode, ref bool cancel)
            {
                this.parent.OnNavigateError(new WebBrowserNavigateErrorEventArgs(Conversions.ToString(URL), Conversions.ToString(frame), Conversions.ToInteger(statusCode), cancel));
            }
        }

        private WebBrowserNavigateErrorEventHandler NavigateErrorEvent;
        /// <summary>
        /// The add and remove accessors swap the delegate with a compare-exchange loop, so
        /// concurrent subscriptions are not lost without a lock. The loop retries until no other
        /// thread has changed the field between the read and the swap.
        /// </summary>
        public event WebBrowserNavigateErrorEventHandler NavigateError
        {
            add
            {
                WebBrowserNavigateErrorEventHandler navigateErrorEventHandler = this.NavigateErrorEvent;
                WebBrowserNavigateErrorEventHandler webBrowserNavigateErrorEventHandler;
                do
                {
                    webBrowserNavigateErrorEventHandler = navigateErrorEventHandler;
                    navigateErrorEventHandler = global::System.Threading.Interlocked.CompareExchange<WebBrowserNavigateErrorEventHandler>(ref NavigateErrorEvent, webBrowserNavigateErrorEventHandler + value, navigateErrorEventHandler);
                }
                while ((object)navigateErrorEventHandler != webBrowserNavigateErrorEventHandler);
            }
            remove
            {
                WebBrowserNavigateErrorEventHandler navigateErrorEventHandler = this.NavigateErrorEvent;
                WebBrowserNavigateErrorEventHandler webBrowserNavigateErrorEventHandler;
                do
                {
                    webBrowserNavigateErrorEventHandler = navigateErrorEventHandler;
                    navigateErrorEventHandler = global::System.Threading.Interlocked.CompareExchange<WebBrowserNavigateErrorEventHandler>(ref NavigateErrorEvent, webBrowserNavigateErrorEventHandler - value, navigateErrorEventHandler);
                }
                while ((object)navigateErrorEventHandler != webBrowserNavigateErrorEventHandler);
            }
        }
        /// <summary>
        /// Every failure is logged before any subscriber runs. The delegate is copied to a local
        /// first, so a concurrent unsubscribe cannot make it null between the check and the call.
        /// </summary>
        protected virtual void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            ErrorStatusCodes code = (ErrorStatusCodes)e.StatusCode;
            Logger.Log.e(String.Format("Error code: {0}, desc: {1}", e.StatusCode, code.ToString()));
            WebBrowserNavigateErrorEventHandler navigateError = NavigateErrorEvent;
            if (navigateError != null)
                navigateError(this, e);
        }

    }
}
