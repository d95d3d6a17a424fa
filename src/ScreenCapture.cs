/*
 * Takes screenshots as System.Drawing bitmaps. CaptureScreen first copies the primary screen
 * through a managed Graphics object. If that throws, it disposes any partial bitmap and falls back
 * to CaptureWindow on the desktop window handle. CaptureWindow copies through raw GDI: it gets the
 * window's device context, blits the full window rectangle into a compatible memory bitmap,
 * releases the contexts, and converts the result into a managed Bitmap before deleting the GDI
 * handle. The nested GDI32 and User32 classes hold the P/Invoke declarations these methods call.
 */
using System;

namespace Zenvitor.CommUtilities
{
    public class ScreenCapture
    {
        #region Methods

        /// <summary>
        /// Creates an Image object containing a screen shot of the entire desktop
        /// </summary>
        /// <returns></returns>
        public static System.Drawing.Image CaptureScreen()
        {
            System.Drawing.Bitmap bmp = null;
            try
            {
                // Only the primary screen's bounds are used, so other monitors are not included.
                int width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                int height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                bmp = new System.Drawing.Bitmap(width, height);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                {
                    // The copy goes from screen origin (0,0) to bitmap origin (0,0). The primary
                    // screen's top-left corner sits at that origin, so the copy covers exactly
                    // that screen.
                    g.CopyFromScreen(0, 0, 0, 0, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size, System.Drawing.CopyPixelOperation.SourceCopy);
                    g.Dispose();
                    // Returning inside the using still disposes the Graphics but not the bitmap,
                    // which the caller then owns.
                    return bmp;
                }
            }
            catch (Exception)
            {
                // Only a bitmap allocated before the failure is disposed. The null-conditional
                // covers a failure while reading the bounds or constructing the bitmap.
                bmp?.Dispose();
            }

            // This runs only after the managed copy failed. The result can itself be null, because
            // CaptureWindow returns null on any exception.
            return CaptureWindow(User32.GetDesktopWindow());
        }

        /// <summary>
        /// Creates an Image object containing a screen shot of a specific window
        /// </summary>
        /// <param name="handle">The handle to the window. (In windows forms, this is obtained by the Handle property)</param>
        /// <returns></returns>
        public static System.Drawing.Image CaptureWindow(IntPtr handle)
        {
            try
            {
                // This is the raster operation passed to BitBlt that copies source pixels
                // unchanged.
                int SRCCOPY = 0x00CC0020;

                // get the hDC of the target window
                IntPtr hdcSrc = ScreenCapture.User32.GetWindowDC(handle);

                // get the size
                ScreenCapture.User32.RECT windowRect = new ScreenCapture.User32.RECT();
                // The rectangle is in screen coordinates and includes the non-client area,
                // matching the window DC from GetWindowDC, so the blit starts at 0,0 of that DC.
                ScreenCapture.User32.GetWindowRect(handle, ref windowRect);

                // checked makes an overflowing subtraction throw, and the catch turns that into a
                // null result. For example, left 0 and right 1920 give a width of 1920.
                int width = checked(windowRect.right - windowRect.left);
                int height = checked(windowRect.bottom - windowRect.top);

                // create a device context we can copy to
                IntPtr hdcDest = ScreenCapture.GDI32.CreateCompatibleDC(hdcSrc);

                // create a bitmap we can copy it to
                IntPtr hBitmap = ScreenCapture.GDI32.CreateCompatibleBitmap(hdcSrc, width, height);

                // select the bitmap object
                IntPtr hOld = ScreenCapture.GDI32.SelectObject(hdcDest, hBitmap);

                // bitblt over
                ScreenCapture.GDI32.BitBlt(hdcDest, 0, 0, width, height, hdcSrc, 0, 0, SRCCOPY);

                // restore selection
                ScreenCapture.GDI32.SelectObject(hdcDest, hOld);

                // clean up 
                ScreenCapture.GDI32.DeleteDC(hdcDest);
                // Both contexts are released before conversion. hBitmap stays usable because it
                // was deselected from hdcDest first.
                ScreenCapture.User32.ReleaseDC(handle, hdcSrc);

                // get a .NET image object for it
                System.Drawing.Bitmap bmp = System.Drawing.Image.FromHbitmap(hBitmap);

                // free up the Bitmap object
                ScreenCapture.GDI32.DeleteObject(hBitmap);

                // FromHbitmap produces an independent managed copy, which is why hBitmap can be
                // deleted first. The caller owns and disposes the returned Bitmap.
                return bmp;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Inner Class - GDI32
        private class GDI32
        {
            public int SRCCOPY = 0x00CC0020;

            [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern int BitBlt(IntPtr hdcDest, int xDest,
                int yDest, int wDest, int hDest, IntPtr hdcSource,
                int xSrc, int ySrc, int RasterOp);
            [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);
            [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
            [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern int DeleteDC(IntPtr hdc);
            [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern int DeleteObject(IntPtr hObject);
            [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);
        }

        #endregion
        #region Inner Class - User32
        /// <summary>
        /// This class is public, unlike GDI32, so CaptureScreen and outside code can call
        /// GetDesktopWindow directly.
        /// </summary>
        public class User32
        {
            [System.Runtime.InteropServices.DllImport("user32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern IntPtr GetDesktopWindow();
            [System.Runtime.InteropServices.DllImport("user32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern IntPtr GetWindowDC(IntPtr hWnd);
            [System.Runtime.InteropServices.DllImport("user32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern Int32 ReleaseDC(IntPtr hWnd, IntPtr hDC);
            [System.Runtime.InteropServices.DllImport("user32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern int GetWindowRect(IntPtr hWnd, ref RECT lpRect);
            /// <summary>
            /// The field order left, top, right, bottom matches the Win32 RECT layout that
            /// GetWindowRect fills by reference.
            /// </summary>
            public struct RECT
            {
                public int left;
                public int top;
                public int right;
                public int bottom;
            }
        }
        #endregion
    }
}
