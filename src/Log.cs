/*
 * Appends timestamped, typed lines to one text file. The constructor stores the path, lets Check
 * delete an oversized file, then writes a blank separator and a header with the calling assembly's
 * name, the version and the OS. The w, i and e overloads read the caller's class and method from
 * the stack, prefix them as "Class::Method: ", and pass the text to the private log. That method
 * opens the file, appends one entry and closes it again. Errors while writing are swallowed there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.VisualBasic;

namespace Zenvitor.CommUtilities
{
	public class Log
	{
		/// <summary>
		/// Null or empty turns every write into a no-op, because log checks it before touching the
		/// disk.
		/// </summary>
		private string _LogFile;
		public string LogFile {
			get { return _LogFile; }
			set { _LogFile = value; }
		}

		public Log(string logfile, string version) {
			this.LogFile = logfile;
			// Check runs before the header is written, so after a delete the header starts the new
			// file.
			this.Check();
			this.newLine();
			this.i("##############################################################");
			// GetCallingAssembly names the assembly whose code called this constructor.
			this.i(System.Reflection.Assembly.GetCallingAssembly().FullName + " Version: " + version);

			string osInfo = "32 bit";
			if (Utils.Is64BitOperatingSystem()) {
				osInfo = "64 bit";
			}
			this.i(System.Environment.OSVersion.ToString() + ", " + osInfo);
		}

		/// <summary>
		/// A file over 4 * 1024 * 1024 = 4,194,304 bytes is deleted outright, with no copy kept,
		/// and the next write starts it fresh. The check runs only when called, so the file can
		/// grow past the limit between calls. Any error is ignored.
		/// </summary>
		public void Check() {
			try{
				if (!string.IsNullOrEmpty(LogFile)
				    && File.Exists(LogFile)) {
					System.IO.FileInfo fileInfo = new System.IO.FileInfo(LogFile);
					if (fileInfo.Length > 4 * 1024 * 1024) {
						// 4M
						Utils.DeleteFile(LogFile);
					}
				}
			} catch (Exception) {
			}
		}

		private void log(string type, string content)
		{
			try {
				if (!string.IsNullOrEmpty(LogFile)) {
					// Empty type and empty content together write only CRLF, which is how newLine
					// makes its separator. If just one of them is empty, a normal timestamped line
					// is still written.
					if (string.IsNullOrEmpty(type) && string.IsNullOrEmpty(content)) {
						content = "\r\n";
					} else {
						// Produces lines shaped like "yyyy/MM/dd HH:mm:ss.fff : INFO : text".
						content = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " : " + type + " : " + content + "\r\n";
					}
					// AppendText creates the file if it is missing, and no handle stays open
					// between entries.
					using (System.IO.StreamWriter writer = File.AppendText(LogFile)) {
						writer.Write(content);
						writer.Flush();
						writer.Close();
					}
				}
			} catch (Exception ex) {
			}
		}

		public void newLine()
		{
			this.log(string.Empty, string.Empty);
		}

		public void log(enumLogType logType, string content)
		{
			// The enum member's name becomes the type column, so ERRO is written as "ERRO".
			this.log(logType.ToString(), content);
		}

		public void w(string content)
		{
			string clsName = string.Empty;
			string fncName = string.Empty;
			try {
				// Frame 0 is this method and frame 1 is its caller. A constructor's frame is a
				// ConstructorInfo, not a MethodInfo, so calls from constructors fall back to the
				// bare content.
				StackTrace st = new StackTrace();
				if ((st.GetFrames()[1].GetMethod() as MethodInfo) != null) {
					fncName = (st.GetFrames()[1].GetMethod() as MethodInfo).Name;
					clsName = (st.GetFrames()[1].GetMethod() as MethodInfo).DeclaringType.Name;
				}
			} catch (Exception ex) {
			}

			if (!string.IsNullOrEmpty(clsName) && !string.IsNullOrEmpty(fncName)) {
				// A call from method Save of class Store writes "Store::Save: text".
				this.log("WARN", string.Format("{0}::{1}: {2}", clsName, fncName, content));
			} else {
				this.log("WARN", content);
			}
		}
		public void i(string content)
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
				this.log("INFO", string.Format("{0}::{1}: {2}", clsName, fncName, content));
			} else {
				this.log("INFO", content);
			}
		}
		public void e(string content)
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
				this.log("ERRO", string.Format("{0}::{1}: {2}", clsName, fncName, content));
			} else {
				this.log("ERRO", content);
			}
		}
		public void e(Exception ex)
		{
			// A null exception writes nothing. ToString adds the message and stack trace.
			if (ex != null) {
				string clsName = string.Empty;
				string fncName = string.Empty;
				try {
					StackTrace st = new StackTrace();
					if ((st.GetFrames()[1].GetMethod() as MethodInfo) != null) {
						fncName = (st.GetFrames()[1].GetMethod() as MethodInfo).Name;
						clsName = (st.GetFrames()[1].GetMethod() as MethodInfo).DeclaringType.Name;
					}
				} catch (Exception e) {
				}

				if (!string.IsNullOrEmpty(clsName) && !string.IsNullOrEmpty(fncName)) {
					this.log("ERRO", string.Format("{0}::{1}: {2}", clsName, fncName, ex.ToString()));
				} else {
					this.log("ERRO", ex.ToString());
				}
			}
		}

		public void w(string className, string funcName, string content)
		{
			// The caller supplies the names, so no stack walk happens.
			this.log("WARN", string.Format("{0}::{1}: {2}", className, funcName, content));
		}

		public void i(string className, string funcName, string content)
		{
			this.log("INFO", string.Format("{0}::{1}: {2}", className, funcName, content));
		}

		public void e(string className, string funcName, string content)
		{
			this.log("ERRO", string.Format("{0}::{1}: {2}", className, funcName, content));
		}
	}
}
