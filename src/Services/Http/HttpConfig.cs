/*
 * Holds process-wide HTTP settings in static members: a version string, a real-IP value, a
 * spare-domain table that can be set only while empty, and a default-domain map. It also builds a
 * User-Agent string from the OS version, this library's assembly version, the entry assembly's
 * product name and version, the request method and the CLR version. The product name is cached
 * after the first non-empty lookup, and any failure while building the string falls back to a
 * shorter form.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenvitor.CommUtilities.Services.Http
{
    public static class HttpConfig
    {
        /// <summary>
        /// Its value is printed by name in the User-Agent; for example, HttpClient prints as
        /// "HttpClient" before the CLR version.
        /// </summary>
        public enum HttpMethod
        {
            /// <summary>
            /// 默认
            /// </summary>
            Defult = 0,
            /// <summary>
            /// HttpWebRequest请求
            /// </summary>
            HttpWebRequest = 1,
            /// <summary>
            /// HttpClient请求
            /// </summary>
            HttpClient = 2
        }
        /// <summary>
        /// 当前Http版本
        /// </summary>
        public static string Version { get; } = "20220630";
        /// <summary>
        /// Null until SetSpareDomains first receives a non-null dictionary.
        /// </summary>
        private static Dictionary<string, string[]> spareDomains;
        /// <summary>
        /// Cache filled by GetProductName. It is only set when the attribute exists.
        /// </summary>
        private static string productName;
        /// <summary>
        /// 填写wx-real-ip
        /// </summary>
        public static string RealIp { get; set; }

        /// <summary>
        /// Returns the stored dictionary itself, so changes made through this reference change the
        /// shared table.
        /// </summary>
        public static Dictionary<string, string[]> SpareDomains { get => spareDomains; }

        /// <summary>
        /// Starts empty. Outside this assembly it can be read and its entries changed, but it
        /// cannot be replaced.
        /// </summary>
        public static Dictionary<string, string> DefultDomain { get; internal set; } = new Dictionary<string, string>();

        /// <summary>
        /// 设置备份域名
        /// </summary>
        /// <param name="domains"></param>
        public static void SetSpareDomains(Dictionary<string, string[]> domains)
        {
            // The first non-null value wins, and later calls are ignored while it is set. Calling
            // with null leaves it null, so a later call can still set it.
            if (SpareDomains == null)
            {
                spareDomains = domains;
            }
        }

        /// <summary>
        /// 获取默认的User-Agent，包含系统版本、产品名称与版本、请求方式及CLR版本
        /// </summary>
        /// <param name="httpMethod"></param>
        /// <returns></returns>
        public static string GetDefaultUserAgent(HttpMethod httpMethod)
        {
            try
            {
                // Only the major and minor parts are used; for example, version 10.0.19045 becomes
                // "10.0".
                string winVersion = (Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString());
                string CLRVersion = (Environment.Version.ToString());
                var productName = GetProductName();
                var productVersion = GetVersion();
                var productCommUtilitiesVersion = GetSelfVersion();
                // Places the OS version, this library's version, the product name and version,
                // then the method name and CLR version separated by "/". Any exception from the
                // lookups, such as GetEntryAssembly returning null, goes to the fallback below.
                return string.Format("Mozilla/5.0 (Windows NT {0}; Zenvitor.CommUtilities.Services.Http/{1}; {2}:{3}) {4}/{5}", winVersion, productCommUtilitiesVersion, productName, productVersion, httpMethod, CLRVersion);
            }
            catch (Exception)
            {
                // The fallback uses the fixed Version property instead of the assembly versions
                // and omits the OS and CLR details.
                return string.Format("Mozilla/5.0 (Windows NT; Zenvitor.CommUtilities.Services.Http/{0};UnkonwProduct) {1}", Version, httpMethod);
            }
        }

        /// <summary>
        /// 获取产品名称
        /// </summary>
        /// <returns></returns>
        private static string GetProductName()
        {
            // An empty product name is never cached, so when the attribute is missing or empty the
            // reflection lookup repeats on every call.
            if (String.IsNullOrEmpty(productName))
            {
                Object[] attributes =
                    Assembly.GetEntryAssembly().GetCustomAttributes(
                        typeof(AssemblyProductAttribute), false);
                if (attributes != null && attributes.Length > 0)
                {
                    productName = ((AssemblyProductAttribute)attributes[0]).Product;
                    return productName;
                }
            }
            else 
            {
                return productName;
            }

            // Reached when the entry assembly has no AssemblyProductAttribute.
            return "";
        }

        private static string GetVersion()
        {
            // Version of the application's entry assembly, not of this library.
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        private static string GetSelfVersion()
        {
            // Version of the assembly containing this code, shown in the User-Agent as the library
            // version.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
