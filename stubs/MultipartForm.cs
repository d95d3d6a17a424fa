/*
 * Reads a multipart/form-data body for the image-share and file-storage stand-ins: text fields
 * and uploaded files. Parts may end their lines with CRLF or LF alone, as senders differ.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Zenvitor.CommUtilities.Stubs
{
    public class MultipartForm
    {
        // Latin-1 maps every byte to one character, so file bytes survive the round trip.
        private static readonly Encoding Bytes = Encoding.GetEncoding(28591);

        private readonly Dictionary<string, string> m_fields = new Dictionary<string, string>();
        private readonly Dictionary<string, KeyValuePair<string, byte[]>> m_files = new Dictionary<string, KeyValuePair<string, byte[]>>();

        public MultipartForm(string contentType, byte[] body)
        {
            Match boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)");
            if (!boundary.Success)
            {
                return;
            }
            string[] parts = Bytes.GetString(body).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None);
            for (int i = 1; i < parts.Length && !parts[i].StartsWith("--"); i++)
            {
                string part = Regex.Replace(Regex.Replace(parts[i], "^\r?\n", ""), "\r?\n\\z", "");
                Match head = Regex.Match(part, "\r?\n\r?\n");
                string headers = part.Substring(0, head.Index);
                string content = part.Substring(head.Index + head.Length);
                string name = Regex.Match(headers, "(?<!file)name=\"?([^\";\r\n]*)").Groups[1].Value;
                Match fileName = Regex.Match(headers, "filename=\"?([^\";\r\n]*)");
                if (fileName.Success)
                {
                    m_files[name] = new KeyValuePair<string, byte[]>(fileName.Groups[1].Value, Bytes.GetBytes(content));
                }
                else
                {
                    m_fields[name] = Encoding.UTF8.GetString(Bytes.GetBytes(content));
                }
            }
        }

        public string Field(string name)
        {
            string value;
            return m_fields.TryGetValue(name, out value) ? value : null;
        }

        public bool HasFile(string name)
        {
            return m_files.ContainsKey(name);
        }

        public string FileName(string name)
        {
            return m_files[name].Key;
        }

        public byte[] FileData(string name)
        {
            return m_files[name].Value;
        }
    }
}
