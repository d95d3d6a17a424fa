/*
 * Sends text to another window as WM_COPYDATA, and sends plain window messages, through User32.
 * Send copies the string into unmanaged ANSI memory, sends it synchronously and frees the buffer
 * once SendMessage returns. GetWindowMessage reads the text pointer of a received COPYDATASTRUCT
 * as ANSI or UTF-16.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Zenvitor.CommUtilities
{
	public class MessageHelper
	{
		public const int WM_USER = 0x0400;
		public const int WM_COPYDATA = 0x4A;

		/// <summary>
		/// Sequential layout keeps the fields in the native structure's order for marshalling.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}

		public MessageHelper()
		{
		}

		[System.Runtime.InteropServices.DllImport("User32.dll")]
		private static extern Int32 RegisterWindowMessage(string lpString);
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		private static extern Int32 SendMessage(Int32 hWnd, Int32 Msg, Int32 wParam, ref COPYDATASTRUCT lParam);

		[System.Runtime.InteropServices.DllImport("User32.dll")]
		private static extern Int32 PostMessage(Int32 hWnd, Int32 Msg, Int32 wParam, ref COPYDATASTRUCT lParam);

		[System.Runtime.InteropServices.DllImport("User32.dll")]
		private static extern Int32 SendMessage(Int32 hWnd, Int32 Msg, Int32 wParam, Int32 lParam);

		[System.Runtime.InteropServices.DllImport("User32.dll")]
		private static extern Int32 PostMessage(Int32 hWnd, Int32 Msg, Int32 wParam, Int32 lParam);

		public static int Send(Int32 hWnd, string msg)
		{
			int result = 0;

			// A handle of 0 or less sends nothing and returns 0.
			if (hWnd > 0) {
				int len = Encoding.Default.GetBytes(msg).Length;
				COPYDATASTRUCT cds = new COPYDATASTRUCT();
				cds.dwData = (IntPtr)100;
				cds.lpData = Marshal.StringToHGlobalAnsi(msg);
				// The byte count plus one includes the terminating null that StringToHGlobalAnsi
				// writes.
				cds.cbData = len + 1;

				result = SendMessage(hWnd, WM_COPYDATA, 0, ref cds);
				// SendMessage returns only after the receiver has handled the message, so freeing
				// here is after use. The receiver must copy the data during handling.
				Marshal.FreeHGlobal(cds.lpData);
			}
			return result;
		}

		public static int SendWindowsMessage(Int32 hWnd, Int32 Msg, Int32 wParam, Int32 lParam)
		{
			int result = 0;

			if (hWnd > 0) {
				result = SendMessage(hWnd, Msg, wParam, lParam);
			}

			return result;
		}

		public enum EncodeMethod
		{
			ANSI,
			UNICODE
		}
		public static string GetWindowMessage(Message m, EncodeMethod encode = EncodeMethod.ANSI)
		{
			string strMsg = string.Empty;
			try {
				object lParam = m.GetLParam(typeof(COPYDATASTRUCT));
				// A null lParam gives a zeroed struct. Its lpData is IntPtr.Zero, for which the
				// PtrToString calls return null.
				COPYDATASTRUCT cds = lParam == null ? new COPYDATASTRUCT() : (COPYDATASTRUCT)lParam;
				if (encode == EncodeMethod.ANSI) {
					strMsg = Marshal.PtrToStringAnsi(cds.lpData);
				}
				if (encode == EncodeMethod.UNICODE) {
					strMsg = Marshal.PtrToStringUni(cds.lpData);
				}
			} catch (Exception ex) {
				// On failure the exception text is returned in place of the message, and callers
				// get no separate error flag.
				strMsg = ex.ToString();
			}
			return strMsg;
		}
	}
}
