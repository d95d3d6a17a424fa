/*
 * Gathers P/Invoke declarations for user32, gdi32, dwmapi, kernel32, shell32 and wininet, along
 * with the constants, structs and enums their arguments need. Other code can use them to shape,
 * animate, drag and layer windows, query DPI, exchange WM_COPYDATA messages, empty the recycle bin
 * and tell WinINet that settings changed. The class holds no state; every member is static or a
 * nested type. The only managed logic is in the idle-time helpers, which fill a LASTINPUTINFO,
 * call GetLastInputInfo and combine its tick stamp with Environment.TickCount. Handles obtained
 * through GetDC, CreateCompatibleDC and the region calls belong to the caller, who must free them
 * with the matching release call.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenvitor.CommUtilities
{
	public sealed class Win32
	{
		/// <summary>
		/// dwflag combines the AW_* constants further down and dwtime is the duration in
		/// milliseconds; e.g. AW_BLEND | AW_ACTIVATE (0x80000 | 0x20000 = 0xA0000) fades a window
		/// in, and adding AW_HIDE animates it out instead.
		/// </summary>
		[DllImport("user32", EntryPoint = "AnimateWindow")]
		public static extern bool AnimateWindow(IntPtr whnd, int dwtime, int dwflag);

        [DllImport("User32.dll", EntryPoint = "SendMessageA", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Paired with SendMessage, releasing the mouse capture and then sending
        /// WIN32_WM_NCLBUTTONDOWN with wParam WIN32_WM_HTCAPTION makes Windows start a caption drag
        /// of a window that has no border.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32", EntryPoint = "mouse_event")]
		public static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, int dwExtraInfo);

        /// <summary>
        /// Returns the region handle as an int; x3 and y3 are the width and height of the ellipse
        /// that rounds each corner, so 10, 10 gives corners with a 5-pixel radius.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int CreateRoundRectRgn(int x1, int y1, int x2, int y2, int x3, int y3);

        /// <summary>
        /// Once SetWindowRgn succeeds, the system owns the region, so the handle from
        /// CreateRoundRectRgn must not be deleted afterwards; bRedraw true repaints the window at
        /// once.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowRgn(IntPtr hwnd, int hRgn, bool bRedraw);

        /// <summary>
        /// Used with GWL_EXSTYLE as a read-modify-write: read the current extended style, OR in
        /// flags such as WS_EX_LAYERED, then write it back with SetWindowLong so the existing bits
        /// are kept.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hwnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hwnd, int nIndex, int dwNewLong);

        [DllImport("user32", SetLastError = true)]
        public static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// A memory DC from CreateCompatibleDC must be freed with DeleteDC, while a DC from GetDC
        /// must go back through ReleaseDC; mixing up the two leaks the DC or makes the call fail.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr GetDC(IntPtr hWnd);

        /// <summary>
        /// Returns the object that was selected before; select it back before deleting the DC,
        /// because a bitmap that is still selected cannot be freed with DeleteObject.
        /// </summary>
        [DllImport("gdi32.dll", ExactSpelling = true)]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObj);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DeleteDC(IntPtr hDC);

        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DeleteObject(IntPtr hObj);

        /// <summary>
        /// Works only on a window that has WS_EX_LAYERED; with dwFlags ULW_ALPHA the BLENDFUNCTION
        /// controls blending, typically BlendOp AC_SRC_OVER, SourceConstantAlpha 255 and
        /// AlphaFormat AC_SRC_ALPHA for a per-pixel-alpha bitmap selected into hdcSrc. Point and
        /// Size here are the nested structs, not the System.Drawing types.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pptSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags);

        /// <summary>
        /// rgnData points to an RGNDATA buffer of nCount bytes; lpXform can be IntPtr.Zero to apply
        /// no transform.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr ExtCreateRegion(IntPtr lpXform, uint nCount, IntPtr rgnData);

        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Affects only windows created after the call, so it belongs before any form is shown;
        /// otherwise Windows may scale the process as a bitmap and GetDeviceCaps reports 96.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetProcessDPIAware();

        // Messages
        public const int LOGPIXELSX = 88;
        public const int LOGPIXELSY = 90;
        /// <summary>
        /// Hit-test codes returned from a WIN32_WM_NCHITTEST handler: answering WIN32_WM_HTCAPTION
        /// instead of WIN32_WM_HTCLIENT makes a press on the client area move the window, and
        /// WIN32_WM_HTBOTTOMRIGHT turns that spot into a resize grip.
        /// </summary>
        public const int WIN32_WM_HTCLIENT = 0x1;
        public const int WIN32_WM_NCPAINT = 0x85;
        public const int WIN32_WM_NCHITTEST = 0x84;
        public const int WIN32_WM_SYSCOMMAND = 0x112;
        public const int WIN32_WM_NCLBUTTONDOWN = 0xA1;
        public const int WIN32_WM_HTCAPTION = 0x2;
        public const int WIN32_WM_HTBOTTOMRIGHT = 0x11;

        public const int WIN32_SC_MAXIMIZE2 = 0xF032;

        /// <summary>
        /// The message carries a COPYDATASTRUCT pointer in lParam, and Windows copies the data into
        /// the receiving process only for the duration of the send, so it has to go through
        /// SendMessage, not PostMessage.
        /// </summary>
        public const int WM_COPYDATA = 0x4A;

        /// <summary>
        /// VBByRefStr marshals each string by reference as ANSI to match the FindWindowA entry
        /// point; both arguments are ref, so they must be variables.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern IntPtr FindWindow([MarshalAs(UnmanagedType.VBByRefStr)]ref string lpClassName, [MarshalAs(UnmanagedType.VBByRefStr)]ref string lpWindowName);
        [DllImport("user32.dll", EntryPoint = "FindWindowExA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, int hWndChildAfter, [MarshalAs(UnmanagedType.VBByRefStr)]ref string lpClassName, [MarshalAs(UnmanagedType.VBByRefStr)]ref string lpWindowName);
        /// <summary>
        /// Queues the message on the window's thread and returns without waiting for it to be
        /// handled.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessageA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int wMsg, int wParam, IntPtr lParam);

        /// <summary>
        /// This overload passes lParam as a string, marshalled according to CharSet.Auto, for
        /// messages whose lParam points to text.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

        /// <summary>
        /// Each MARGINS side sets how far the frame extends into the client area, and all four at
        /// -1 turns the whole window into glass; the call only succeeds while
        /// DwmIsCompositionEnabled reports true.
        /// </summary>
        [DllImport("dwmapi.dll")]
        internal static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS pMarInset);

        [DllImport("dwmapi.dll")]
        internal static extern int DwmIsCompositionEnabled(out bool pfEnabled);

        [DllImport("dwmapi.dll")]
        internal static extern int DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE dwAttribute, ref int pvAttribute, int cbAttribute);

        /// <summary>
        /// Pack = 1 keeps the four bytes contiguous, as the native BLENDFUNCTION expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        /// <summary>
        /// Field order matches the native SIZE and POINT, so this struct and Point can be passed by
        /// ref to UpdateLayeredWindow.
        /// </summary>
        public struct Size
        {
            public int cx;

            public int cy;

            public Size(int x, int y)
            {
                cx = x;
                cy = y;
            }
        }

        public struct Point
        {
            public int x;

            public int y;

            public Point(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        public enum WindowsMessages
        {
            NULL = 0x0,
            WM_NCPAINT = 0x85,
            WM_NCACTIVATE = 0x86,
            WM_SHOWWINDOW = 0x18
        }

        /// <summary>
        /// cbData is the byte count of the buffer at lpData; dwData is a free value the receiver
        /// can use to tell message kinds apart.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        public const byte AC_SRC_OVER = 0x0;
        public const int ULW_ALPHA = 0x2;
        public const byte AC_SRC_ALPHA = 0x1;
        public const int AW_HOR_POSITIVE = 0x1;
        public const int AW_HOR_NEGATIVE = 0x2;
        public const int AW_VER_POSITIVE = 0x4;
        public const int AW_VER_NEGATIVE = 0x8;
        public const int AW_CENTER = 0x10;
        public const int AW_HIDE = 0x10000;
        public const int AW_ACTIVATE = 0x20000;
        public const int AW_SLIDE = 0x40000;
        public const int AW_BLEND = 0x80000;

        public const int SW_SHOWNOACTIVE = 4;
        public const int WS_MINIMIZEBOX = 0x20000;

        public const int WS_SYSMENU = 0x80000;

        public static readonly int HTCAPTION;

        public const int GWL_EXSTYLE = -20;

        /// <summary>
        /// Flags can be combined. Members equal to 0, such as WS_EX_LEFT, WS_EX_LTRREADING and
        /// WS_EX_RIGHTSCROLLBAR, are defaults and can't be tested with HasFlag, which is always
        /// true for zero. WS_EX_PALETTEWINDOW is 0x100 | 0x80 | 0x8 = 0x188.
        /// </summary>
        [Flags()]
        public enum ExtendedWindowStyleFlags : uint
        {
            WS_EX_DLGMODALFRAME = 0x1U,
            WS_EX_NOPARENTNOTIFY = 0x4U,
            WS_EX_TOPMOST = 0x8U,
            WS_EX_ACCEPTFILES = 0x10U,
            WS_EX_TRANSPARENT = 0x20U,
            WS_EX_MDICHILD = 0x40U,
            WS_EX_TOOLWINDOW = 0x80U,
            WS_EX_WINDOWEDGE = 0x100U,
            WS_EX_CLIENTEDGE = 0x200U,
            WS_EX_CONTEXTHELP = 0x400U,
            WS_EX_RIGHT = 0x1000U,
            WS_EX_LEFT = 0x0U,
            WS_EX_RTLREADING = 0x2000U,
            WS_EX_LTRREADING = 0x0U,
            WS_EX_LEFTSCROLLBAR = 0x4000U,
            WS_EX_RIGHTSCROLLBAR = 0x0U,
            WS_EX_CONTROLPARENT = 0x10000U,
            WS_EX_STATICEDGE = 0x20000U,
            WS_EX_APPWINDOW = 0x40000U,
            WS_EX_PALETTEWINDOW = (WS_EX_WINDOWEDGE | WS_EX_TOOLWINDOW | WS_EX_TOPMOST),
            WS_EX_LAYERED = 0x80000U,
            WS_EX_NOINHERITLAYOUT = 0x100000U,
            WS_EX_LAYOUTRTL = 0x400000U,
            WS_EX_COMPOSITED = 0x2000000U,
            WS_EX_NOACTIVATE = 0x8000000U
        }

        /// <summary>
        /// Values count up from 1 by position, so DWMWA_NCRENDERING_POLICY is 2 and DWMWA_CLOAK is
        /// 13; inserting or reordering members would send DwmSetWindowAttribute the wrong
        /// attribute.
        /// </summary>
        internal enum DWMWINDOWATTRIBUTE
        {
            DWMWA_NCRENDERING_ENABLED = 1,
            DWMWA_NCRENDERING_POLICY,
            DWMWA_TRANSITIONS_FORCEDISABLED,
            DWMWA_ALLOW_NCPAINT,
            DWMWA_CAPTION_BUTTON_BOUNDS,
            DWMWA_NONCLIENT_RTL_LAYOUT,
            DWMWA_FORCE_ICONIC_REPRESENTATION,
            DWMWA_FLIP3D_POLICY,
            DWMWA_EXTENDED_FRAME_BOUNDS,
            DWMWA_HAS_ICONIC_BITMAP,
            DWMWA_DISALLOW_PEEK,
            DWMWA_EXCLUDED_FROM_PEEK,
            DWMWA_CLOAK,
            DWMWA_CLOAKED,
            DWMWA_FREEZE_REPRESENTATION,
            DWMWA_LAST
        }

        /// <summary>
        /// The field order left, right, top, bottom must stay as it is, because the struct is
        /// passed by ref to DwmExtendFrameIntoClientArea.
        /// </summary>
        public struct MARGINS
        {
            internal int cxLeftWidth;
            internal int cxRightWidth;
            internal int cyTopHeight;
            internal int cyBottomHeight;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms645467(v=vs.85).aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct LASTINPUTINFO
        {
            /// <summary>
            /// cbSize must be set to the struct size before the call or GetLastInputInfo fails;
            /// dwTime is the tick count at the last input.
            /// </summary>
            public uint cbSize;
            public uint dwTime;
        }

        /// <summary>
        /// 处于Idle状态的时间。
        /// </summary>
        [DllImport("User32.dll", SetLastError = true)]
        private extern static bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// 获取最近一次键盘或鼠标响应开始算起的，系统Idle的时间。
        /// 单位为毫秒
        /// </summary>
        /// <returns></returns>
        public static uint GetIdleTime()
        {
            LASTINPUTINFO lastInPut = new LASTINPUTINFO();
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);
            GetLastInputInfo(ref lastInPut);

            // The subtraction runs on uint and wraps, so the result stays right across a tick
            // count rollover; e.g. a tick of 100 and a dwTime of 4294967196 still give 200 ms.
            return ((uint)Environment.TickCount) - lastInPut.dwTime;
        }

        /// <summary>
        /// 获取自系统启动以来经过的毫秒数。
        /// </summary>
        /// <returns></returns>
        public static long GetTickCount()
        {
            // Environment.TickCount is a signed int, so after about 24.9 days of uptime this value
            // turns negative; widening it to long keeps that sign.
            return Environment.TickCount;
        }

        /// <summary>
        /// 获取最近一次键盘或鼠标响应开始到系统启动所经过的毫秒数。
        /// </summary>
        /// <returns></returns>
        public static long GetLastInputTime()
        {
            LASTINPUTINFO lastInPut = new LASTINPUTINFO();
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);
            // On failure the Win32 error code becomes the message text of a plain Exception, so
            // callers have to catch Exception itself.
            if (!GetLastInputInfo(ref lastInPut))
            {
                throw new Exception(Marshal.GetLastWin32Error().ToString());
            }

            // Uses the same millisecond tick scale as GetTickCount, so within one rollover period
            // idle time is GetTickCount minus this value.
            return lastInPut.dwTime;
        }
        [DllImport("Kernel32.dll")]
        private static extern uint GetLastError();

        #region Auto Clear Windows Recycle Bin
        /// <summary>
        /// The members are bit flags to be OR-ed; e.g. SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI |
        /// SHERB_NOSOUND = 0x7 empties the bin with no dialog, progress window or sound.
        /// </summary>
        public enum RecycleFlags : uint
        {
            /// <summary>
            /// No confirmation dialog box
            /// </summary>
            SHERB_NOCONFIRMATION = 0x000001,
            /// <summary>
            /// No progress tracking window during deletion
            /// </summary>
            SHERB_NOPROGRESSUI = 0x000002,
            /// <summary>
            /// No sound when emptied
            /// </summary>
            SHERB_NOSOUND = 0x000004
        }

        /// <summary>
        /// Windows自带的API,自动清空回收站
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="pszRootPath"></param>
        /// <param name="dwFlags"></param>
        /// <returns></returns>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        public static extern uint SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlags dwFlags);
        #endregion
        #region IE代理操作
        // This function allows the IE settings to be modified
        [DllImport("wininet.dll")]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// Calling InternetSetOption with INTERNET_OPTION_SETTINGS_CHANGED and then
        /// INTERNET_OPTION_REFRESH, each with a zero buffer and zero length, makes running WinINet
        /// clients pick up changed proxy settings.
        /// </summary>
        public const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        public const int INTERNET_OPTION_REFRESH = 37;
        #endregion
    }
}
