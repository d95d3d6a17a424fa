using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Zenvitor.CommUtilities.Base.V2.Helpers
{
    internal static class Utils
    {
        public static int ConvertToInt(string text)
        {
            int result;
            int.TryParse(text, out result);
            return result;
        }

        public static string DecryptString(string text, string key)
        {
            return Zenvitor.CommUtilities.Utils.DESDecode(text, key);
        }

        public static string GetFileVersion(string path)
        {
            return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion : string.Empty;
        }

        public static object GetJsonValueFromKey(object json, string key, object defaultValue)
        {
            return Zenvitor.CommUtilities.Utils.GetJsonValueFromKey(json, key, defaultValue);
        }

        public static object GetValueFromDictionary(IDictionary dict, object key, object defaultValue)
        {
            return Zenvitor.CommUtilities.Utils.GetValueFromDictionary(dict, key, defaultValue);
        }

        public static int GetRandomUnusedPort()
        {
            return Zenvitor.CommUtilities.Utils.GetRandomUnusedPort();
        }

        public static Process GetProcessByID(int id)
        {
            try
            {
                return Process.GetProcessById(id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Dictionary<string, object> NameValueCollectionToDictionary(NameValueCollection collection, bool ignoreCase)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            foreach (string key in collection.AllKeys.Where(k => k != null))
            {
                dict[key] = collection[key];
            }
            return dict;
        }

        /// <summary>
        /// Removes the hosts file lines that map the support site's domain.
        /// </summary>
        public static void FixHostsEntryForSupportDomain()
        {
            try
            {
                string hostsFile = Path.Combine(Environment.SystemDirectory, @"drivers\etc\hosts");
                if (!File.Exists(hostsFile))
                {
                    return;
                }
                string domain = new Uri(CommProduct.GetSupportUrl("English")).Host;
                string[] lines = File.ReadAllLines(hostsFile);
                string[] kept = lines.Where(line => line.TrimStart().StartsWith("#") ||
                    !line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Contains(domain, StringComparer.OrdinalIgnoreCase)).ToArray();
                if (kept.Length != lines.Length)
                {
                    File.WriteAllLines(hostsFile, kept);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
