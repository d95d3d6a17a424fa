/*
 * Provides a JSON extension that leaves out null properties, and a single shared logger that
 * forwards messages to the assignable logWrite callback with a level tag. The one-argument logging
 * methods find their caller through the stack trace and prefix the message with "Class::Method: ".
 * The three-argument overloads take those names from the caller instead. While logWrite is null,
 * every call is dropped.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json;

namespace Zenvitor.CommUtilities.Services.Helper
{
    public static class JsonExtensions
    {
        /// <summary>
        /// This is settable, so replacing it changes every later ToJson call. The static
        /// constructor starts it with NullValueHandling.Ignore, so null properties are omitted from
        /// the output.
        /// </summary>
        public static JsonSerializerSettings DefaultJsonSerializerSettings { get; set; }

        static JsonExtensions()
        {
            DefaultJsonSerializerSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
        }

        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj, DefaultJsonSerializerSettings);
        }
    }

    public class LogHelper
    {
        /// <summary>
        /// [TRACE|INFO|WARN|ERRO]
        /// </summary>
        public static Action<string, string> logWrite;

        private static Object logLock = new Object();
        private static LogHelper log = null;

        public static LogHelper Log
        {
            get
            {
                // Creation happens under the lock so concurrent first calls share one instance;
                // every access takes the lock, even after creation.
                lock (logLock)
                {
                    if (log == null)
                    {
                        log = new LogHelper();
                    }
                }

                return log;
            }
        }

        public void w(String content)
        {
            String className = String.Empty;
            String funcName = String.Empty;

            try
            {
                // Frame 0 is this method and frame 1 is its caller, so a call from Foo.Bar logs
                // "Foo::Bar: text". Constructors are not MethodInfo, so the cast gives null and
                // the message is logged without a prefix.
                var frame = new StackTrace().GetFrames()[1];
                var method = frame.GetMethod() as MethodInfo;
                if (method != null)
                {
                    funcName = method.Name;
                    className = method.DeclaringType.Name;
                }
            }
            catch (Exception)
            {

            }

            // If either name is missing, for example because the stack lookup threw or found no
            // MethodInfo, the bare content is logged.
            if (!String.IsNullOrEmpty(className) && !String.IsNullOrEmpty(funcName))
            {
                logWrite?.Invoke("WARN", String.Format("{0}::{1}: {2}", className, funcName, content));
            }
            else
            {
                logWrite?.Invoke("WARN", content);
            }

            
        }

        public void i(String content)
        {
            String className = String.Empty;
            String funcName = String.Empty;

            try
            {
                var frame = new StackTrace().GetFrames()[1];
                var method = frame.GetMethod() as MethodInfo;
                if (method != null)
                {
                    funcName = method.Name;
                    className = method.DeclaringType.Name;
                }
            }
            catch (Exception)
            {

            }

            if (!String.IsNullOrEmpty(className) && !String.IsNullOrEmpty(funcName))
            {
                logWrite?.Invoke("INFO", String.Format("{0}::{1}: {2}", className, funcName, content));
            }
            else
            {
                logWrite?.Invoke("INFO", content);
            }
        }

        public void e(String content)
        {
            String className = String.Empty;
            String funcName = String.Empty;

            try
            {
                var frame = new StackTrace().GetFrames()[1];
                var method = frame.GetMethod() as MethodInfo;
                if (method != null)
                {
                    funcName = method.Name;
                    className = method.DeclaringType.Name;
                }
            }
            catch (Exception)
            {

            }

            if (!String.IsNullOrEmpty(className) && !String.IsNullOrEmpty(funcName))
            {
                logWrite?.Invoke("ERRO", String.Format("{0}::{1}: {2}", className, funcName, content));
            }
            else
            {
                logWrite?.Invoke("ERRO", content);
            }
        }

        public void e(Exception ex)
        {
            // A null exception writes nothing at all, not even a level tag.
            if (ex == null)
            {
                return;
            }

            String className = String.Empty;
            String funcName = String.Empty;

            try
            {
                var frame = new StackTrace().GetFrames()[1];
                var method = frame.GetMethod() as MethodInfo;
                if (method != null)
                {
                    funcName = method.Name;
                    className = method.DeclaringType.Name;
                }
            }
            catch (Exception)
            {

            }
            if (!String.IsNullOrEmpty(className) && !String.IsNullOrEmpty(funcName))
            {
                // ex.ToString() includes the exception type, message and stack trace.
                logWrite?.Invoke("ERRO", String.Format("{0}::{1}: {2}", className, funcName, ex.ToString()));
            }
            else
            {
                logWrite?.Invoke("ERRO", ex.ToString());
            }
        }

        /// <summary>
        /// These overloads skip the stack walk and use the given names unchecked, so empty names
        /// still produce the "::" separator.
        /// </summary>
        public void w(String className, String funcName, String content)
        {
            logWrite?.Invoke("WARN", String.Format("{0}::{1}: {2}", className, funcName, content));
        }

        public void i(String className, String funcName, String content)
        {
            logWrite?.Invoke("INFO", String.Format("{0}::{1}: {2}", className, funcName, content));
        }

        public void e(String className, String funcName, String content)
        {
            logWrite?.Invoke("ERRO", String.Format("{0}::{1}: {2}", className, funcName, content));
        }
    }
}
