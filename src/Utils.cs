/*
 * Helpers shared across the program, grouped by area: reading embedded resources and streams,
 * navigating and serializing JSON with Newtonsoft.Json, MD5 hashing, DES string encryption and
 * Base64 decoding, reading and writing INI files line by line, and querying the local machine,
 * registry and file system. Every member is static, and only the default DES key is shared between
 * methods. EncryptString and DESDecode are meant to be paired: both build their cipher through
 * CreateDES, so a string encrypted with a key decodes only with the same key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// Shared helpers for resources, JSON, text encodings, files and the local machine.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Used by CreateDES whenever the caller's key is null or empty, so EncryptString with its
        /// default argument and DESDecode with an empty key work with the same key.
        /// </summary>
        private const string DEFAULT_DES_KEY = "Zv2016Cu";

        #region Resources and streams
        /// <summary>
        /// Defaults to this class's own assembly. With a namespace, the exact name namespace + "."
        /// + name is requested. Without one, the first manifest name that equals name or ends with
        /// "." + name is returned; for example "a.json" finds "X.Res.a.json". Returns null when
        /// nothing matches.
        /// </summary>
        public static Stream GetResource(string name, Assembly asm = null, string defaultNamespace = null)
        {
            if (asm == null)
            {
                asm = typeof(Utils).Assembly;
            }
            if (!string.IsNullOrEmpty(defaultNamespace))
            {
                return asm.GetManifestResourceStream(defaultNamespace + "." + name);
            }
            foreach (string resourceName in asm.GetManifestResourceNames())
            {
                if (resourceName == name || resourceName.EndsWith("." + name))
                {
                    return asm.GetManifestResourceStream(resourceName);
                }
            }
            return null;
        }

        public static string GetStringFromStream(Stream stream)
        {
            if (stream == null)
            {
                return string.Empty;
            }
            // The reader disposes the stream when done, so the caller must not use the stream
            // afterwards. A null stream gives an empty string.
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Copies from the source's current position to its end; neither stream is rewound or
        /// disposed.
        /// </summary>
        public static void CopyStreamTo(Stream from, Stream to)
        {
            from.CopyTo(to);
        }
        #endregion

        #region Json and dictionaries
        public static object GetJsonValueFromKey(object json, string key, object defaultValue)
        {
            return GetJsonValueFromKey(json, new string[] { key }, defaultValue);
        }

        /// <summary>
        /// Walks the path one key at a time, and each step needs the current token to be a JObject.
        /// A missing key or a non-object in the middle gives defaultValue. A leaf JValue is
        /// unwrapped to its plain .NET value, while objects and arrays come back as tokens. A JSON
        /// null is a JValue, so it returns null rather than defaultValue. An empty path returns
        /// json itself, or defaultValue if json is not a JToken.
        /// </summary>
        public static object GetJsonValueFromKey(object json, string[] path, object defaultValue = null)
        {
            JToken token = json as JToken;
            foreach (string key in path)
            {
                JObject obj = token as JObject;
                if (obj == null)
                {
                    return defaultValue;
                }
                token = obj[key];
            }
            if (token == null)
            {
                return defaultValue;
            }
            JValue value = token as JValue;
            if (value != null)
            {
                return value.Value;
            }
            return token;
        }

        public static JObject ParseJson(string json)
        {
            return JObject.Parse(json);
        }

        /// <summary>
        /// Nested JSON objects and arrays come back as Newtonsoft tokens inside the dictionary, not
        /// as nested dictionaries.
        /// </summary>
        public static Dictionary<object, object> ParaseDictionaryFromJson(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<object, object>>(json);
        }

        public static string SerializeObjectToJsonString(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static string SerializeDictionaryToJsonString(IDictionary dict)
        {
            return JsonConvert.SerializeObject(dict);
        }

        /// <summary>
        /// A null dictionary gives defaultValue. A key that is present with a null value returns
        /// null.
        /// </summary>
        public static object GetValueFromDictionary(IDictionary dict, object key, object defaultValue)
        {
            if (dict != null && dict.Contains(key))
            {
                return dict[key];
            }
            return defaultValue;
        }

        /// <summary>
        /// Matching uses string equality, so it is case-sensitive; a null array gives false.
        /// </summary>
        public static bool InArray(string value, string[] array)
        {
            return array != null && Array.IndexOf(array, value) >= 0;
        }

        /// <summary>
        /// Only values are URL-encoded and keys are written as they are; for example {a: "x y"}
        /// becomes "a=x+y". An empty collection gives an empty string.
        /// </summary>
        public static string ParseQueryStringFromNameValueCollection(NameValueCollection collection)
        {
            List<string> pairs = new List<string>();
            foreach (string key in collection.AllKeys)
            {
                pairs.Add(key + "=" + HttpUtility.UrlEncode(collection[key]));
            }
            return string.Join("&", pairs.ToArray());
        }
        #endregion

        #region Hashes and encodings
        public static string MD5(string text, int length = 32)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                string hex = BitConverter.ToString(hash).Replace("-", "").ToLower();
                // Any length other than 16 returns all 32 hex characters. For 16, it returns the
                // middle characters 8 through 23 of the lowercase hex string.
                return length == 16 ? hex.Substring(8, 16) : hex;
            }
        }

        private static DESCryptoServiceProvider CreateDES(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                key = DEFAULT_DES_KEY;
            }
            // The key is padded with spaces or cut to 8 characters; "abc" becomes "abc" plus five
            // spaces, and "abcdefghij" becomes "abcdefgh". The same bytes serve as both Key and
            // IV.
            byte[] keyBytes = Encoding.UTF8.GetBytes(key.PadRight(8).Substring(0, 8));
            return new DESCryptoServiceProvider() { Key = keyBytes, IV = keyBytes };
        }

        public static string EncryptString(string text, string key = "")
        {
            using (DESCryptoServiceProvider des = CreateDES(key))
            {
                byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                // A null text is encrypted as an empty string, and the ciphertext is returned as
                // Base64.
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DESDecode(string text, string key)
        {
            using (DESCryptoServiceProvider des = CreateDES(key))
            {
                // Throws on input that is not Base64, and on ciphertext that does not decrypt
                // under this key.
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static class Base64
        {
            /// <summary>
            /// Null or empty input gives an empty string. Input that is not Base64 either rethrows
            /// the FormatException or returns empty, depending on throwOnError.
            /// </summary>
            public static string Decode(string text, bool throwOnError)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return string.Empty;
                }
                try
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(text));
                }
                catch (FormatException)
                {
                    if (throwOnError)
                    {
                        throw;
                    }
                    return string.Empty;
                }
            }
        }
        #endregion

        #region INI
        public static class INI
        {
            /// <summary>
            /// Lines are trimmed, and section and key names compare case-insensitively. The first
            /// matching key in the section wins and its value is trimmed. A missing file or key
            /// gives defaultValue. Lines that appear before any header match only when section is
            /// null.
            /// </summary>
            public static string GetINI(string section, string key, string defaultValue, string file)
            {
                if (!File.Exists(file))
                {
                    return defaultValue;
                }
                string currentSection = null;
                foreach (string rawLine in File.ReadAllLines(file))
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        currentSection = line.Substring(1, line.Length - 2).Trim();
                    }
                    else if (string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                    {
                        int pos = line.IndexOf('=');
                        if (string.Equals(line.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        {
                            return line.Substring(pos + 1).Trim();
                        }
                    }
                }
                return defaultValue;
            }

            /// <summary>
            /// Rewrites the whole file on every call. An existing key is replaced in place as
            /// key=value. Otherwise the key is inserted after the last non-empty line of the
            /// section, or a new section is appended at the end of the file.
            /// </summary>
            public static void WriteINI(string section, string key, string value, string file)
            {
                List<string> lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
                string currentSection = null;
                int sectionEnd = -1;
                for (int i = 0; i < lines.Count; i++)
                {
                    string line = lines[i].Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        currentSection = line.Substring(1, line.Length - 2).Trim();
                        if (string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase))
                        {
                            // If the section header appears more than once, sectionEnd ends up
                            // inside the last occurrence.
                            sectionEnd = i + 1;
                        }
                    }
                    else if (string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase))
                    {
                        int pos = line.IndexOf('=');
                        if (pos > 0 && string.Equals(line.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        {
                            lines[i] = key + "=" + value;
                            File.WriteAllLines(file, lines.ToArray());
                            return;
                        }
                        // Blank lines do not move sectionEnd. With ["[a]","x=1","","[b]"], writing
                        // y=2 to section a inserts at index 2, before the blank line.
                        if (line.Length > 0)
                        {
                            sectionEnd = i + 1;
                        }
                    }
                }
                if (sectionEnd < 0)
                {
                    lines.Add("[" + section + "]");
                    sectionEnd = lines.Count;
                }
                lines.Insert(sectionEnd, key + "=" + value);
                File.WriteAllLines(file, lines.ToArray());
            }
        }
        #endregion

        #region System
        /// <summary>
        /// A Version object is returned as its ToString. Anything else yields its first run of
        /// dot-separated digits; "v1.2.3-beta" gives "1.2.3", and null or text without digits gives
        /// an empty string.
        /// </summary>
        public static string GetVer(object version)
        {
            if (version is Version)
            {
                return version.ToString();
            }
            Match match = Regex.Match(Convert.ToString(version), @"\d+(\.\d+)*");
            return match.Success ? match.Value : string.Empty;
        }

        public static string GetOSLanguage()
        {
            // Passes the installed UI culture's two-letter code, such as "en", to
            // Lang.GetLangName.
            return Lang.GetLangName(CultureInfo.InstalledUICulture.TwoLetterISOLanguageName);
        }

        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static string GetUniqID()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }

        public static int GetRandomUnusedPort()
        {
            // Binding to port 0 makes the OS pick a free loopback port. The listener is stopped
            // before returning, so nothing holds the port until the caller binds to it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string GetHttpAcceptLanguage(bool withName)
        {
            // The invariant culture has an empty Name, which falls back to "en-US". With withName
            // set, the result is a whole header line, such as "Accept-Language: en-US".
            string value = CultureInfo.CurrentUICulture.Name;
            if (string.IsNullOrEmpty(value))
            {
                value = "en-US";
            }
            return withName ? "Accept-Language: " + value : value;
        }

        public static void EnableInternetExplorerActiveScripting()
        {
            try
            {
                // Writes a DWORD named after this executable's file name under the current user's
                // FEATURE_BROWSER_EMULATION key. Any failure is ignored.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                {
                    string exeName = Path.GetFileName(System.Windows.Forms.Application.ExecutablePath);
                    key.SetValue(exeName, 11001, RegistryValueKind.DWord);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Files
        /// <summary>
        /// Tries "name (1).ext", "name (2).ext", and so on until no file has that name; for example
        /// "report.txt" becomes "report (1).txt". Only files are checked, and nothing is created.
        /// </summary>
        public static string GetNoDuplicateName(string path)
        {
            if (!File.Exists(path))
            {
                return path;
            }
            string dir = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            int i = 1;
            string candidate;
            do
            {
                candidate = Path.Combine(dir, string.Format("{0} ({1}){2}", name, i, ext));
                i += 1;
            } while (File.Exists(candidate));
            return candidate;
        }

        public static void MoveFile(string from, string to)
        {
            // The existing destination is deleted first, so the move can replace it.
            if (File.Exists(to))
            {
                File.Delete(to);
            }
            File.Move(from, to);
        }

        /// <summary>
        /// Any error during the delete is swallowed, so a file that cannot be removed is left in
        /// place without notice.
        /// </summary>
        public static void DeleteFile(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
