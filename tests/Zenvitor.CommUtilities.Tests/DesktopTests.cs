/*
 * Desktop tests that build real Windows Forms controls: an XContainer title bar is shown in a
 * Form, painted to bitmaps and checked pixel by pixel, then driven with simulated mouse input to
 * check button clicks and form dragging. Both XWebBrowser variants are tested for how InvokeApp
 * passes parsed JSON to the host callback. NavigateError is raised through the browser's private
 * event helper, created by reflection. The single-instance mutex and MessageHelper's WM_COPYDATA
 * decoding and sending are checked last. The title bar test shows a form and reads the mouse
 * position, so it needs an interactive desktop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using PassportBrowser = Zenvitor.CommUtilities.Passport.XWebBrowser;
using ExtensibilityBrowser = Zenvitor.CommUtilities.XWebBrowserExtensibility.XWebBrowser;

namespace Zenvitor.CommUtilities.Tests
{
    public class DesktopTests
    {
        // Lets the test press and release the mouse as Windows Forms would.
        private class MouseContainer : XContainer
        {
            /// <summary>
            /// Calls the protected handlers directly, with no message loop, so x and y are client
            /// coordinates of the bar. Any other string for what does nothing.
            /// </summary>
            public void Mouse(string what, int x, int y)
            {
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
                if (what == "down") OnMouseDown(e);
                if (what == "move") OnMouseMove(e);
                if (what == "up") OnMouseUp(e);
            }
        }

        // Captures the page that the browser's NavigateError handler shows; the engine is not here.
        private class CapturingBrowser : PassportBrowser
        {
            public new string DocumentText { get; set; }
        }

        /// <summary>
        /// Renders the whole control to a new bitmap of its own size. The caller owns the bitmap
        /// and must dispose it.
        /// </summary>
        private static Bitmap Paint(Control control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        [Fact]
        public void TitleBarPaintsAndRaisesButtonClicks()
        {
            // Pins the close button's bitmap width. The hit points used below, 18 and 54 pixels
            // from the right edge, are chosen for this layout.
            Assert.Equal(16, ResMgr.Table.BtnControlboxCloseNormal.Width);
            using (Form form = new Form() { Size = new Size(400, 300), StartPosition = FormStartPosition.Manual, Location = new Point(10, 10) })
            {
                MouseContainer bar = new MouseContainer() { ContainerForm = form, Text = "Title text", ControlboxCloseButtonEnabled = true, ControlboxMinimumButtonEnabled = true };
                Panel body = new Panel() { Dock = DockStyle.Fill };
                bar.Controls.Add(body);
                form.Controls.Add(bar);
                List<XContainer.ButtonType> clicks = new List<XContainer.ButtonType>();
                bar.OnButtonClicked += (type, e) => clicks.Add(type);
                form.Show();
                // Attaching the bar is expected to make the form borderless, and the filled body
                // must start just below the title bar.
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.Equal(bar.TitleBarHeight, body.Top);

                using (Bitmap painted = Paint(bar))
                {
                    // Pixel (5,5) must be the black background. The loop then scans x 10–79, y
                    // 15–39 for any non-black pixel, which proves the caption text was drawn.
                    Assert.Equal(Color.Black.ToArgb(), painted.GetPixel(5, 5).ToArgb());
                    bool caption = false;
                    for (int x = 10; x < 80 && !caption; x++)
                        for (int y = 15; y < 40 && !caption; y++)
                            caption = painted.GetPixel(x, y).ToArgb() != Color.Black.ToArgb();
                    Assert.True(caption);
                }

                int right = bar.Width;
                // Hovering 18 px from the right edge must paint the close area red at the top
                // right corner, while the minimum area 54 px in stays black.
                bar.Mouse("move", right - 18, 26);
                using (Bitmap hovered = Paint(bar))
                {
                    Assert.Equal(Color.FromArgb(231, 17, 35).ToArgb(), hovered.GetPixel(right - 3, 3).ToArgb());
                    Assert.Equal(Color.Black.ToArgb(), hovered.GetPixel(right - 54, 3).ToArgb());
                }
                bar.Mouse("down", right - 18, 26);
                bar.Mouse("up", right - 18, 26);
                bar.Mouse("down", right - 54, 26);
                bar.Mouse("up", right - 54, 26);
                // A down and up on the same spot counts as a click, and the clicks are reported in
                // order: Close, then Minimum.
                Assert.Equal(new[] { XContainer.ButtonType.Close, XContainer.ButtonType.Minimum }, clicks.ToArray());

                // With Minimum off and Maximum on, the repaint comes before the click. The same
                // spot 54 px in is then expected to report Maximum.
                bar.ControlboxMinimumButtonEnabled = false;
                bar.ControlboxMaximumButtonEnabled = true;
                Paint(bar).Dispose();
                bar.Mouse("down", right - 54, 26);
                bar.Mouse("up", right - 54, 26);
                Assert.Equal(XContainer.ButtonType.Maximum, clicks[2]);
                // Painting in the maximized state has no assertion; only the absence of an
                // exception is tested.
                form.WindowState = FormWindowState.Maximized;
                Paint(bar).Dispose();
                form.WindowState = FormWindowState.Normal;

                // A press away from the buttons drags the form. It must end up at the screen mouse
                // position minus the press offset (120,20), and the release adds no click.
                bar.Mouse("down", 120, 20);
                bar.Mouse("move", 130, 25);
                Assert.Equal(Point.Subtract(Control.MousePosition, new Size(120, 20)), form.Location);
                bar.Mouse("up", 130, 25);
                Assert.Equal(3, clicks.Count);
            }
        }

        [Fact]
        public void BrowsersBridgeScriptAndApp()
        {
            List<JObject> received = new List<JObject>();
            // The callback records the parsed JSON and returns "action:count". Both "null" and
            // non-JSON input reach it as an empty object, which gives "x:0".
            PassportBrowser passport = new PassportBrowser((action, json) => { received.Add(json); return action + ":" + json.Count; }, null);
            Assert.Equal("login:1", passport.InvokeApp("login", "{\"id\":5}"));
            Assert.Equal(5, (int)received[0]["id"]);
            Assert.Equal("x:0", passport.InvokeApp("x", "null"));
            Assert.Equal("x:0", passport.InvokeApp("x", "not json"));
            // A browser built without a callback is expected to answer InvokeApp with an empty
            // string.
            Assert.Equal("", new PassportBrowser().InvokeApp("x", "{}"));
            Form owner = new Form();
            // The form passed as the second argument is expected to become ContainerForm.
            Assert.Same(owner, new PassportBrowser(null, owner).ContainerForm);
            // With no page loaded, InvokeScript is expected to return an empty string.
            Assert.Equal("", passport.InvokeScript(new { id = 5 }));

            // In this variant, an empty string and a JSON array both reach the callback as {}, so
            // only objects pass through.
            ExtensibilityBrowser page = new ExtensibilityBrowser((action, json) => action + "=" + json.ToString(Newtonsoft.Json.Formatting.None), null);
            Assert.Equal("go={\"a\":1}", page.InvokeApp("go", "{\"a\":1}"));
            Assert.Equal("go={}", page.InvokeApp("go", ""));
            Assert.Equal("go={}", page.InvokeApp("go", "[1]"));
            Assert.Equal("", new ExtensibilityBrowser().InvokeApp("go", "{}"));
            Assert.Equal("", page.InvokeScript(new[] { 1 }));
        }

        [Fact]
        public void NavigateErrorShowsTheBundledErrorPage()
        {
            CapturingBrowser browser = new CapturingBrowser();
            List<int> codes = new List<int>();
            ExtensibilityBrowser page = new ExtensibilityBrowser();
            // The page's NavigateError event must receive the raw status code, including the
            // negative HRESULT-style value used below.
            page.NavigateError += (s, e) => codes.Add(e.StatusCode);

            // For 404, the error page must contain the code and its name, and the {error-details}
            // placeholder must be replaced. For a code without a name such as 7, the number
            // appears in both places.
            RaiseNavigateError(browser, 404);
            Assert.Contains("Unable to connect to remote server", browser.DocumentText);
            Assert.Contains("Error code: 404 (HTTP_STATUS_NOT_FOUND)", browser.DocumentText);
            Assert.DoesNotContain("{error-details}", browser.DocumentText);
            RaiseNavigateError(browser, 7);
            Assert.Contains("Error code: 7 (7)", browser.DocumentText);

            RaiseNavigateError(page, unchecked((int)0x800C0005));
            Assert.Equal(new[] { unchecked((int)0x800C0005) }, codes.ToArray());
        }

        // Calls the browser's event sink through DWebBrowserEvents2, as the engine would.
        private static void RaiseNavigateError(WebBrowser browser, int status)
        {
            // The helper is looked up first on the base type, which finds it for CapturingBrowser
            // (derived from the Passport browser), and then on the type itself, which finds it for
            // the Extensibility browser.
            Type helperType = browser.GetType().BaseType.GetNestedType("WebBrowser2EventHelper", System.Reflection.BindingFlags.NonPublic)
                ?? browser.GetType().GetNestedType("WebBrowser2EventHelper", System.Reflection.BindingFlags.NonPublic);
            DWebBrowserEvents2 sink = (DWebBrowserEvents2)Activator.CreateInstance(helperType, browser);
            // Boxed as object, because the DWebBrowserEvents2.NavigateError signature takes these
            // arguments by ref as objects.
            object url = "http://127.0.0.1:1/", frame = "", code = status;
            bool cancel = false;
            sink.NavigateError(null, ref url, ref frame, ref code, ref cancel);
        }

        [Fact]
        public void SingleInstanceAndWindowMessages()
        {
            // Within one process, a second CreateMutex must return false while the first is held.
            // Releasing it afterwards lets later runs take it again.
            bool first = SingleInstance.CreateMutex();
            bool second = SingleInstance.CreateMutex();
            Assert.True(first);
            Assert.False(second);
            SingleInstance.ReleaseMutex();

            foreach (MessageHelper.EncodeMethod encode in new[] { MessageHelper.EncodeMethod.ANSI, MessageHelper.EncodeMethod.UNICODE })
            {
                IntPtr text = encode == MessageHelper.EncodeMethod.ANSI ? Marshal.StringToHGlobalAnsi("hello") : Marshal.StringToHGlobalUni("hello");
                // Builds a real WM_COPYDATA lParam in unmanaged memory, with dwData 0x64 and
                // cbData 6. Both buffers are freed once the decoded text has been compared.
                MessageHelper.COPYDATASTRUCT data = new MessageHelper.COPYDATASTRUCT() { dwData = (IntPtr)0x64, cbData = 6, lpData = text };
                IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                Marshal.StructureToPtr(data, lParam, false);
                Assert.Equal("hello", MessageHelper.GetWindowMessage(Message.Create(IntPtr.Zero, MessageHelper.WM_COPYDATA, IntPtr.Zero, lParam), encode));
                Marshal.FreeHGlobal(lParam);
                Marshal.FreeHGlobal(text);
            }
            // Sending to window handle 0 is expected to return 0 from both send helpers.
            Assert.Equal(0, MessageHelper.SendWindowsMessage(0, MessageHelper.WM_USER, 1, 2));
            Assert.Equal(0, MessageHelper.Send(0, "nobody"));
        }
    }
}
