using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Zenvitor.CommUtilities.Services.Helper
{
    internal static class Utils
    {
        public static bool InArray(string value, string[] array)
        {
            return Zenvitor.CommUtilities.Utils.InArray(value, array);
        }

        public static string ParseQueryStringFromNameValueCollection(NameValueCollection collection)
        {
            return Zenvitor.CommUtilities.Utils.ParseQueryStringFromNameValueCollection(collection);
        }

        public static string MD5(string text, int length)
        {
            return Zenvitor.CommUtilities.Utils.MD5(text, length);
        }

        public static string GetStringFromStream(Stream stream)
        {
            return Zenvitor.CommUtilities.Utils.GetStringFromStream(stream);
        }

        public static string GetGZipStringFromStream(Stream stream)
        {
            using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
