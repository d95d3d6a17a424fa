/*
 * Gives static access to one shared Log that writes to Config.CommUtilitiesLogFile. Each level
 * method adds the caller's "Class::Method: " prefix and passes the whole text through
 * Utils.EncryptString. It prepends "++" and writes the result with the matching enumLogType
 * through Log.log, which adds the readable timestamp and type.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.VisualBasic;

namespace Zenvitor.CommUtilities
{
	internal class Logger
	{
		private const string _VERSION = "20221227";
		private const string _SIGN = "++";

		/// <summary>
		/// Created once, by either the Log property or UpdateLog. Both create only while this is
		/// null, so a later change to Config.CommUtilitiesLogFile does not move an existing log.
		/// </summary>
		private static Log m_log = null;
		internal static Log Log {
			get {
				if (m_log == null) {
					m_log = new Log(Config.CommUtilitiesLogFile, _VERSION);
					m_log.Check();
				}
				return m_log;
			}
		}

		/// <summary>
		/// Forces creation without writing anything. An existing instance is kept as is.
		/// </summary>
		internal static void UpdateLog()
		{
			if (m_log == null) {
				m_log = new Log(Config.CommUtilitiesLogFile, _VERSION);
				m_log.Check();
			}
		}

		internal static void e(Exception ex)
		{
			string clsName = string.Empty;
			string fncName = string.Empty;
			try {
				StackTrace st = new StackTrace();
				// Frame 1 is the code that called this method, not Logger itself.
				if ((st.GetFrames()[1].GetMethod() as MethodInfo) != null) {
					fncName = (st.GetFrames()[1].GetMethod() as MethodInfo).Name;
					clsName = (st.GetFrames()[1].GetMethod() as MethodInfo).DeclaringType.Name;
				}
			} catch (Exception e) {
			}
			string content = ex.ToString();
			if (!string.IsNullOrEmpty(clsName) && !string.IsNullOrEmpty(fncName)) {
				content = string.Format("{0}::{1}: {2}", clsName, fncName, ex.ToString());
			}
			// The caller prefix is encrypted along with the message, so only "++", the timestamp
			// and the type stay readable in the file.
			content = _SIGN + Utils.EncryptString(content, "");
			Log.log(enumLogType.ERRO, content);
		}

		internal static void e(string content)
		{
			string clsName = string.Empty;
			string fncName = string.Empty;
			try {
				StackTrace st = new StackTrace();
				if ((st.GetFrames()[1].GetMethod() as MethodInfo) != null) {
					fncName = (st.GetFrames()[1].GetMethod() as MethodInfo).Name;
					clsName = (st.GetFrames()[1].GetMethod() as MethodInfo).DeclaringType.Name;
				}
			} catch (Exception ex) {
			}

			if (!string.IsNullOrEmpty(clsName) && !string.IsNullOrEmpty(fncName)) {
				content = string.Format("{0}::{1}: {2}", clsName, fncName, content);
			}
			content = _SIGN + Utils.EncryptString(content, "");
			Log.log(enumLogType.ERRO, content);
		}

		public static void i(string content)
		{
			string clsName = string.Empty;
			string fncName = string.Empty;
			try {
				StackTrace st = new StackTrace();
				if ((st.GetFrames()[1].GetMethod() as MethodInfo) != null) {
					fncName = (st.GetFrames()[1].GetMethod() as MethodInfo).Name;
					clsName = (st.GetFrames()[1].GetMethod() as MethodInfo).DeclaringType.Name;
				}
			} catch (Exception ex) {
			}

			// Works on a copy, so the prefix is added to tmp and content is left unchanged.
			string tmp = content;
			if (!string.IsNullOrEmpty(clsName) && !string.IsNullOrEmpty(fncName)) {
				tmp = string.Format("{0}::{1}: {2}", clsName, fncName, content);
			}
			tmp = _SIGN + Utils.EncryptString(tmp, "");
			Log.log(enumLogType.INFO, tmp);
		}

		public static void w(string content)
		{
			string clsName = string.Empty;
			string fncName = string.Empty;
			try {
				StackTrace st = new StackTrace();
				if ((st.GetFrames()[1].GetMethod() as MethodInfo) != null) {
					fncName = (st.GetFrames()[1].GetMethod() as MethodInfo).Name;
					clsName = (st.GetFrames()[1].GetMethod() as MethodInfo).DeclaringType.Name;
				}
			} catch (Exception ex) {
			}

			string tmp = content;
			if (!string.IsNullOrEmpty(clsName) && !string.IsNullOrEmpty(fncName)) {
				tmp = string.Format("{0}::{1}: {2}", clsName, fncName, content);
			}
			tmp = _SIGN + Utils.EncryptString(tmp, "");
			Log.log(enumLogType.WARN, tmp);
		}
	}
}
