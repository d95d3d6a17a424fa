/*
 * Reads the screen DPI once, on first use of the class, and turns it into horizontal and vertical
 * factors relative to 96 DPI. The GetScaled* helpers multiply ints, points, sizes and paddings by
 * these factors. The static constructor marks the process DPI-aware before querying the device
 * context, so the reading reflects the real setting. All state is static and shared, and every
 * scaling method returns its input unchanged unless Scaled is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.CommUtilities
{
    public class DpiHelper
    {
        #region Fields

        /// <summary>
        /// Device-capability indices passed to GetDeviceCaps for logical pixels per inch along the
        /// width and height.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        /// <summary>
        /// The 96 DPI baseline; these values stay in place if no device context can be obtained.
        /// </summary>
        private static float dpiX = 96f;
        private static float dpiY = 96f;
        private static Boolean dpiAware = false;
        /// <summary>
        /// Set only when horizontal DPI exceeds 96, and every GetScaled* method checks this flag
        /// alone, so a vertical DPI or a DPI below 96 does not by itself enable scaling.
        /// </summary>
        private static Boolean m_Scaled = false;
        private static float m_dpiScaleFactorX = 1f;
        private static float m_dpiScaleFactorY = 1f;

        #endregion Fields

        #region Constructors

        public DpiHelper()
        {
        }

        #endregion Constructors

        #region Properties

        public static Boolean Scaled
        {
            get { return m_Scaled; }
            private set { m_Scaled = value; }
        }

        /// <summary>
        /// Awareness has to be declared before the DPI is read, or Windows may report a virtualized
        /// 96 DPI to the process.
        /// </summary>
        static DpiHelper()
        {
            SetDpiAware();
            GetSystemDpi();
        }

        public static float DpiScaleFactorX
        {
            get { return m_dpiScaleFactorX; }
            private set { m_dpiScaleFactorX = value; }
        }

        public static float DpiScaleFactorY
        {
            get { return m_dpiScaleFactorY; }
            private set { m_dpiScaleFactorY = value; }
        }

        /// <summary>
        /// Compares the factors with 1 instead of reading Scaled, so this is true at 72 DPI (factor
        /// 0.75) even though Scaled stays false and no GetScaled* call changes anything.
        /// </summary>
        public static bool NeedDpiAdjust
        {
            get { return DpiScaleFactorX != 1 || DpiScaleFactorY != 1; }
        }

        #endregion

        #region Methods

        #region DPIAWARE

        /// <summary>
        /// Once the flag is set, repeated calls do nothing; the flag is also set on systems below
        /// major version 6, where the call is skipped.
        /// </summary>
        public static void SetDpiAware()
        {
            if (!dpiAware)
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    Win32.SetProcessDPIAware();
                }
                dpiAware = true;
            }
        }

        #endregion

        #region ScaleX,ScaleY
        /// <summary>
        /// Math.Round rounds midpoints to even: at 120 DPI (factor 1.25), 10 gives 12.5 and becomes
        /// 12, while 14 gives 17.5 and becomes 18. The checked context throws OverflowException
        /// when the result does not fit an int.
        /// </summary>
        public static int GetScaledValue(int val, ScaleXY scaleXY = ScaleXY.X)
        {
            int retVal;

            if (!m_Scaled)
                retVal = val;
            else
            {
                if (scaleXY == ScaleXY.X)
                    retVal = checked((int)Math.Round(val * m_dpiScaleFactorX));
                else
                    retVal = checked((int)Math.Round(val * m_dpiScaleFactorY));
            }

            return retVal;
        }

        /// <summary>
        /// Unlike the int overload, this neither rounds nor checks overflow, and the direction must
        /// be given.
        /// </summary>
        public static float GetScaledValue(float val, ScaleXY scaleXY)
        {
            float retVal;
            if (!DpiHelper.m_Scaled)
                retVal = val;
            else
            {
                if (scaleXY == ScaleXY.X)
                    retVal = val * DpiHelper.m_dpiScaleFactorX;
                else
                    retVal = val * DpiHelper.m_dpiScaleFactorY;
            }

            return retVal;
        }

        /// <summary>
        /// X uses the horizontal factor and Y the vertical one; at 144 DPI (factor 1.5), point (10,
        /// 20) becomes (15, 30).
        /// </summary>
        public static Point GetScaledPoint(Point pt)
        {
            Point retVal;

            if (!m_Scaled)
                retVal = pt;
            else
            {
                retVal = checked(new Point((int)Math.Round(pt.X * m_dpiScaleFactorX), (int)Math.Round(pt.Y * m_dpiScaleFactorY)));
            }

            return retVal;
        }

        public static Point GetScaledPoint(int x, int y)
        {
            Point retVal;

            if (!m_Scaled)
                retVal = new Point(x, y);
            else
            {
                retVal = checked(new Point((int)Math.Round(x * m_dpiScaleFactorX), (int)Math.Round(y * m_dpiScaleFactorY)));
            }

            return retVal;
        }

        public static Size GetScaledSize(Size val)
        {
            Size retVal;

            if (!m_Scaled)
                retVal = val;
            else
            {
                retVal = checked(new Size((int)Math.Round(val.Width * m_dpiScaleFactorX), (int)Math.Round(val.Height * m_dpiScaleFactorY)));
            }

            return retVal;
        }

        public static Size GetScaledSize(int width, int height)
        {
            Size retVal;

            if (!m_Scaled)
                retVal = new Size(width, height);
            else
            {
                retVal = checked(new Size((int)Math.Round(width * m_dpiScaleFactorX), (int)Math.Round(height * m_dpiScaleFactorY)));
            }

            return retVal;
        }

        /// <summary>
        /// Keeps the fractional part, so at 120 DPI a width of 10 becomes 12.5 instead of 12.
        /// </summary>
        public static SizeF GetScaledSizeF(SizeF val)
        {
            SizeF retVal;

            if (!m_Scaled)
                retVal = val;
            else
            {
                retVal = new SizeF(val.Width * m_dpiScaleFactorX, val.Height * m_dpiScaleFactorY);
            }

            return retVal;
        }

        public static SizeF GetScaledSizeF(float width, float height)
        {
            SizeF retVal;

            if (!m_Scaled)
                retVal = new SizeF(width, height);
            else
            {
                retVal = new SizeF(width * m_dpiScaleFactorX, height * m_dpiScaleFactorY);
            }
            return retVal;
        }

        public static Padding GetScaledPadding(Padding val)
        {
            Padding retVal;

            if (!m_Scaled)
                retVal = val;
            else
            {
                // Left and Right take the horizontal factor, Top and Bottom the vertical one, and
                // each is rounded separately.
                retVal = checked(new Padding((int)Math.Round(val.Left * m_dpiScaleFactorX), (int)Math.Round(val.Top * m_dpiScaleFactorY), (int)Math.Round(val.Right * m_dpiScaleFactorX), (int)Math.Round(val.Bottom * m_dpiScaleFactorY)));
            }

            return retVal;
        }

        public static Padding GetScaledPadding(int left, int top, int right, int bottom)
        {
            Padding retVal;

            if (!m_Scaled)
                retVal = new Padding(left, top, right, bottom);
            else
            {
                retVal = checked(new Padding((int)Math.Round(left * m_dpiScaleFactorX), (int)Math.Round(top * m_dpiScaleFactorY), (int)Math.Round(right * m_dpiScaleFactorX), (int)Math.Round(bottom * m_dpiScaleFactorY)));
            }

            return retVal;
        }
        #endregion ScaleX,ScaleY


        private static void GetSystemDpi()
        {
            IntPtr hdc = Win32.GetDC(IntPtr.Zero);
            // If the screen DC cannot be obtained, nothing is updated, so the factors stay at 1
            // and Scaled stays false.
            if (hdc != IntPtr.Zero)
            {
                try
                {
                    dpiX = Win32.GetDeviceCaps(hdc, LOGPIXELSX);
                    dpiY = Win32.GetDeviceCaps(hdc, LOGPIXELSY);

                    // Factor is DPI divided by 96: 120 gives 1.25 and 144 gives 1.5.
                    m_dpiScaleFactorX = dpiX / 96;
                    m_dpiScaleFactorY = dpiY / 96;

                    m_Scaled = dpiX > 96;
                }
                finally
                {
                    // Inside finally, so the DC is released even if GetDeviceCaps throws.
                    Win32.ReleaseDC(IntPtr.Zero, hdc);
                }
            }
        }

        #endregion Methods

        #region

        /// <summary>
        /// Chooses which factor the single-value GetScaledValue overloads apply.
        /// </summary>
        public enum ScaleXY : int
        {
            X,
            Y
        }

        #endregion
    }
}
