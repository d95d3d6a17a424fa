 /*
  * Loads assemblies shipped as manifest resources of the executing assembly and keeps them in a
  * static dictionary keyed by Assembly.FullName, which Get looks up. Load first tries the bytes
  * from memory; when that throws, it writes them to a file of the given name in the temp folder
  * and loads that file.
  */
 using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime;

namespace Zenvitor.CommUtilities
{
    public class EmbeddedAssembly
    {
        private static Dictionary<string, Assembly> dic = null;
        public static void Load(String embeddedResource, String fileName)
        {
            if (dic == null)
            {
                dic = new Dictionary<string, Assembly>();
            }
            Byte[] ba = null;
            Assembly asm = null;

            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource))
            {
                if (s is null)
                {
                    throw new Exception(embeddedResource + " is not found in Embedded Resources.");
                }
                // The whole resource is read into one array sized from the stream length.
                ba = new byte[Convert.ToInt32(s.Length)];
                s.Read(ba, 0, Convert.ToInt32(s.Length));
                try
                {
                    //直接试试加载内存中的数据，如果是dll不抛异常直接返回就行
                    asm = Assembly.Load(ba);
                    // Any failure in this block, including Add rejecting a FullName already
                    // stored, is swallowed and control goes on to the temp-file path.
                    dic.Add(asm.FullName, asm);
                    return;
                }
                catch (Exception e)
                {
                }
            }

            bool alreadyExists = false;
            string fullName = "";
            using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
            {
                // The SHA-1 of the resource is compared with that of any existing temp file, so
                // the file is rewritten only when missing or different; a later run with unchanged
                // bytes reuses it.
                string fileHash = BitConverter.ToString(sha1.ComputeHash(ba)).Replace("-", string.Empty);

                fullName = System.IO.Path.GetTempPath() + fileName;
                if (System.IO.File.Exists(fullName))
                {
                    var newBytes = System.IO.File.ReadAllBytes(fullName);
                    string oldFileHash = BitConverter.ToString(sha1.ComputeHash(newBytes)).Replace("-", string.Empty);
                    if (fileHash == oldFileHash)
                    {
                        alreadyExists = true;
                    }
                    else
                        alreadyExists = false;
                }
                else
                    alreadyExists = false;
            }

            if (!alreadyExists)
            {
                System.IO.File.WriteAllBytes(fullName, ba);
            }

            asm = System.Reflection.Assembly.LoadFile(fullName);
            dic.Add(asm.FullName, asm);
        }

        /// <summary>
        /// 通过名称获取已加载的程序集
        /// </summary>
        /// <param name="assemblyFullName">程序集全名（com.xxxxx.xxxx.dll）</param>
        /// <returns></returns>
        public static Assembly Get(string assemblyFullName)
        {
            // Returns null when nothing was loaded or the name is absent; the key must match a
            // FullName stored by Load exactly.
            if (dic == null || dic.Count == 0)
            {
                return null;
            }
            else if (dic.ContainsKey(assemblyFullName))
            {
                return dic[assemblyFullName];
            }
            else
            {
                return null;
            }
        }
    }
}
