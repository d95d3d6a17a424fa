/*
 * Forwards Error, Info and Warning messages to one static callback, passing the level's enum name
 * as the first argument; when no callback is set every call does nothing.
 */
using System;

namespace Zenvitor.CommUtilities.Base.V2
{
    public class LogHelper
    {
        public enum ErrorType
        {
            Error = 0,
            Info = 1,
            Warning = 2
        }

        /// <summary>
        /// Shared process-wide; arguments are the level text ("Error", "Info" or "Warning"), then
        /// fucname, then data, and assigning it replaces any earlier callback.
        /// </summary>
        public static Action<string, string, string> logWrite = null;
        public static void Error(string fucname, string data)
        {
            if (logWrite != null)
            {
                logWrite(ErrorType.Error.ToString(), fucname, data);
            }
        }

        public static void Info(string fucname, string data)
        {
            if (logWrite != null)
            {
                logWrite(ErrorType.Info.ToString(), fucname, data);
            }
        }

        public static void Warning(string fucname, string data)
        {
            if (logWrite != null)
            {
                logWrite(ErrorType.Warning.ToString(), fucname, data);
            }
        }
    }
}
