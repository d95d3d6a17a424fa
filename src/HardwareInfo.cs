/*
 * Produces a machine fingerprint. FingerPrint returns a cached value from memory or from the
 * registry value "hash" under Hardware_KEY; otherwise it gathers user name, computer name, total
 * memory and WMI data for CPU, BIOS, base board, disk and video, serializes it to JSON and hashes
 * it with Utils.MD5. The result is written back to the registry, so later runs reuse it even if
 * hardware readings change. GetUID derives a separate value from the system volume's serial number
 * and serves as the fallback when gathering fails and as the answer when useOldUid is true.
 * Identifier is the shared WQL helper behind every hardware section.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Zenvitor.CommUtilities
{
    public class HardwareInfo
    {
        private const string Hardware_KEY = "Software\\Zenvitor\\ZenvitorFingerPrint";
        /// <summary>
        /// This ANSI declaration returns the serial as a long and is used for the first read in
        /// GetUID; the overload below reads the same serial as an int.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetVolumeInformationA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern int GetVolumeInformation([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpRootPathName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpVolumeNameBuffer, int nVolumeNameSize, ref long lpVolumeSerialNumber, int lpMaximumComponentLength, int lpFileSystemFlags, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileSystemNameBuffer, int nFileSystemNameSize);
        [DllImport("Kernel32.dll")]
        private static extern bool GetVolumeInformation(string strRoot, StringBuilder strVolumeName, int nSizeName, ref int serial, ref int maxComponentLength, ref int nFSOptions, StringBuilder strFileSystemName, int nFSNameSize);

        /// <summary>
        /// Guards the one-time computation in FingerPrint; m_fingerPrint is the process-wide cache
        /// it fills.
        /// </summary>
        private static object fingerPrintLock = new object();//全局锁
        private static string m_fingerPrint = string.Empty;

		/// <summary>
		/// 获取wmiClass中wmiProperty的属性值
		/// </summary>
		/// <param name="wmiClass"></param>
		/// <param name="wmiProperty"></param>
		/// <returns></returns>
		private static Dictionary<string,string> Identifier(string wmiClass, string[] wmiProperty)
        {
            Dictionary<string, string> kvp = new Dictionary<string,string>();

            string text;
            ManagementObjectCollection managementObjectCollection;
            try
            {
                // For VideoInfo this builds "SELECT DriverVersion,Name FROM
                // Win32_VideoController".
                text = string.Join(",", wmiProperty);
                using (var searcher = new ManagementObjectSearcher(string.Format("SELECT {0} FROM {1}", text, wmiClass)))
                using (managementObjectCollection = searcher.Get())
                foreach (ManagementBaseObject managementBaseObject in managementObjectCollection)
                {
                    string[] array = wmiProperty;
                    for (int i = 0; i < array.Length; i++)
                    {
                        string text2 = array[i];
                        if (managementBaseObject[text2] != null)
                        {
							string value = managementBaseObject[text2].ToString();
							kvp.Add(text2, value);
						}
                    }
                    // Only the first returned instance is read, so with several disks or video
                    // controllers just one contributes; null properties are left out rather than
                    // stored empty.
                    break;
                }
            }
            catch (Exception ex)//对于测试机，这些东西可能会取不到
            {
            }
			// WMI failures are swallowed inside the try, so callers receive whatever was collected
			// so far, possibly an empty dictionary.
			return kvp;
		}
        public static Dictionary<String,String> CpuInfo()
        {
            //处理の器
            return Identifier("Win32_Processor", new string[]
            {
                "UniqueId",
                "ProcessorId",
                "Name",
                "Manufacturer",
                "MaxClockSpeed"
            });
        }
        public static Dictionary<String,String> BiosInfo()
        {
            //BIOS信息
            return Identifier("Win32_BIOS", new string[]
            {
                "Manufacturer",
                "SMBIOSBIOSVersion",
                "IdentificationCode",
                "SerialNumber",
                "ReleaseDate",
                "Version"
            });
        }
        public static Dictionary<String,String> DiskInfo()
        {
            Dictionary<String, String> diskSign = null;
            // A configured "NativeInfo"/"Disk" entry overrides WMI: it is decoded with
            // Utils.DESDecode and parsed as a JSON string dictionary, and the WMI query runs only
            // when that yields null or the entry is empty.
            string diskConfigJsonStr = Config.GetConfig("NativeInfo", "Disk", "");

            if (!string.IsNullOrEmpty(diskConfigJsonStr))
            {
                diskConfigJsonStr = Utils.DESDecode(diskConfigJsonStr, "");

                diskSign = (Dictionary<String, String>)JsonConvert.DeserializeObject(diskConfigJsonStr, typeof(Dictionary<String, String>));
                if(diskSign != null)
                    return diskSign;
            }

            //磁盘序列号
            diskSign = Identifier("Win32_DiskDrive", new string[]
            {
                "Model",
                "Manufacturer",
                "Signature",
                "TotalHeads"
            });

            return diskSign;
        }
        public static Dictionary<String,String> BaseBoardInfo()
        {
            
            //主板
            var ret =  Identifier("Win32_BaseBoard", new string[]
            {
                "Model",
                "Manufacturer",
                "Name",
                "SerialNumber"
            });
			//主板序列号可能是Base Board Serial Number，需要替换
			if(ret.ContainsKey("SerialNumber") && ret["SerialNumber"].Contains("filled"))
			{
				// A serial containing "filled" is replaced by a random GUID, so each fresh
				// computation differs; the saved registry value is what keeps the fingerprint
				// stable afterwards.
				ret["SerialNumber"] = Guid.NewGuid().ToString();
				Logger.i("SerialNumber error:" + ret["SerialNumber"]);
			}
			return ret;
        }
        public static Dictionary<String,String> VideoInfo()
        {
            //显卡
            return Identifier("Win32_VideoController", new string[]
            {
                "DriverVersion",
                "Name"
            });
        }

        /// <summary>
        /// 获取机器指纹
        /// </summary>
        /// <param name="useOldUid">true：使用旧的uid；false：尽量消除不同机器指纹一样的情况，但依然无法保证不通机器重复的情况</param>
        /// <returns></returns>
        public static String FingerPrint(bool useOldUid = false)
        {


            // This path bypasses both caches: it recomputes GetUID(false) on every call and saves
            // nothing.
            if (useOldUid)
            {
                return HardwareInfo.GetUID(false);
            }
            // A registry hit is taken without the lock; computation runs under the lock with a
            // second emptiness check, so concurrent first callers compute and save once.
            if (string.IsNullOrEmpty(m_fingerPrint))
            {
                //尝试去取配置的
                string regHash = GetHardware();
                if (!String.IsNullOrEmpty(regHash))
                {
                    m_fingerPrint = regHash;
                    return m_fingerPrint;
                }


                lock (fingerPrintLock)
                {
                    if (string.IsNullOrEmpty(m_fingerPrint))
                    {
                        try
                        {

                            //拿不到给个id
                            Dictionary<Object, Object> dic = new Dictionary<Object, Object>();

                            dic.Add("ComputerInfo", new Dictionary<string, string>(){
                                { "UserName", System.Environment.UserName },
                                { "ComputerName", Zenvitor.CommUtilities.My.MyProject.Computer.Name },
                                { "TotalPhysicalMemory", (Zenvitor.CommUtilities.My.MyProject.Computer.Info.TotalPhysicalMemory).ToString()}});
                            // Each section has its own catch substituting a random GUID string, so
                            // one failing section changes the hash instead of aborting it; since
                            // Identifier swallows WMI errors, these catch only exceptions raised
                            // outside it, such as from DiskInfo's config decoding.
                            try
                            {
                                dic.Add("Cpu", CpuInfo());
                            }
                            catch (Exception ex)
                            {
                                dic.Add("Cpu", Guid.NewGuid().ToString());
                            }


                            try
                            {
                                dic.Add("Bios", BiosInfo());
                            }
                            catch (Exception ex)
                            {
                                dic.Add("Bios", Guid.NewGuid().ToString());
                            }


                            try
                            {
                                dic.Add("BaseBoard", BaseBoardInfo());
                            }
                            catch (Exception ex)
                            {
                                dic.Add("BaseBoard", Guid.NewGuid().ToString());
                            }


                            try
                            {
                                dic.Add("Disk", DiskInfo());
                            }
                            catch (Exception ex)
                            {
                                dic.Add("Disk", Guid.NewGuid().ToString());
                            }

                            try
                            {
                                dic.Add("Video", VideoInfo());
                            }
                            catch (Exception ex)
                            {
                                dic.Add("Video", Guid.NewGuid().ToString());
                            }

                            //取所有硬件信息

                            string deviceInfo = Utils.SerializeDictionaryToJsonString(dic);
                            Logger.i("devise info:" + deviceInfo);
                            //结果硬件信息
                            m_fingerPrint = Utils.MD5(deviceInfo);
                        }
                        catch (Exception ex)
                        {
                            // If the whole computation fails, the full volume-serial UID becomes
                            // the fingerprint, and it is still saved below.
                            m_fingerPrint = HardwareInfo.GetUID(true);
                            Logger.i("devise info error:" + ex.ToString());
                        }

                        SaveFingerPrint(m_fingerPrint);
                    }
                }
            }

            return m_fingerPrint;
        }

        /// <summary>
        /// Builds the same dictionary as FingerPrint but without per-section fallbacks, caching or
        /// saving: any failure returns GetUID(true) for the whole result, and every call
        /// recomputes.
        /// </summary>
        public static String FingerPrintTest()
        {
            string fingerPrint;
            //fix:获取不到时报错
            try
            {
                //拿不到给个id
                string deviceInfo = Utils.SerializeDictionaryToJsonString(new Dictionary<Object, Object>
                    {
					    { "ComputerInfo", new Dictionary<string, string>(){
                                { "UserName", System.Environment.UserName },
						        { "ComputerName", Zenvitor.CommUtilities.My.MyProject.Computer.Name },
						        { "TotalPhysicalMemory", (Zenvitor.CommUtilities.My.MyProject.Computer.Info.TotalPhysicalMemory).ToString()}}},
                        { "Cpu", HardwareInfo.CpuInfo()},
                        { "Bios", HardwareInfo.BiosInfo() },
                        { "BaseBoard", HardwareInfo.BaseBoardInfo() },
                        { "Disk", HardwareInfo.DiskInfo() },
                        { "Video", HardwareInfo.VideoInfo() }
					    });

                Logger.i("devise info:" + deviceInfo);
                fingerPrint = Utils.MD5(deviceInfo);
            }
            catch(Exception ex)
            {
                fingerPrint = HardwareInfo.GetUID(true);

            }

            return fingerPrint;
        }

        private static string GetUID(bool full = false)
        {
            long serial = 0;
            int maxComponentLength = 0, fSOptions = 0;
            string str;

            try
            {
                //获取硬盘信息
                string str1 = new string('\0', 255);
                string lpFileSystemNameBuffer = new string('\0', 255);

                // Resolves the root of the drive holding the system folder, e.g. "C:\".
                str = Directory.GetDirectoryRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                GetVolumeInformation(ref str, ref str1, 256, ref serial, maxComponentLength, fSOptions, ref lpFileSystemNameBuffer, 256);

                //取C盘序列号
                string strDiskSerial = serial.ToString();
                StringBuilder LabelName = new StringBuilder(1024);
                StringBuilder SystemName = new StringBuilder(1024);
                int LabelNameSize = LabelName.Capacity;
                int SerialNumber = 0;
                int MaximumComponentLength = 0;
                GetVolumeInformation(str, LabelName, LabelNameSize, ref SerialNumber, ref MaximumComponentLength, ref MaximumComponentLength, SystemName, LabelNameSize);
                // Example: serial 0x1A2B gives hex "1a2b", and the loop joins character codes 49,
                // 97, 50 and 98 into "49975098"; a negative serial yields eight hex digits in
                // two's complement.
                string strHex = Convert.ToString(SerialNumber, 16);
                string strASCII = "";
                int S;
                for (S = 0; S <= strHex.Length - 1; S++)
                {
                    strASCII = strASCII + (Strings.Asc(strHex.Substring(S, 1))).ToString();
                }
                // The decimal serial from the first read and the code string from the second are
                // hashed together, so both reads feed the result.
                string strHard = Utils.MD5(strDiskSerial + strASCII, 32); //妙用:使分布变均匀
                if (full)
                {
                    return strHard;
                }
                else
                {
                    string str2 = "";
                    // Each hash character becomes its character code and the first 20 digits form
                    // the short UID; if fewer than 20 digits result, Substring throws and the
                    // catch returns the fixed short value.
                    for (S = 0; S <= strHard.Length - 1; S++)
                    {
                        str2 = str2 + (Strings.Asc(strHard.Substring(S, 1))).ToString();
                    }
                    string str3 = str2.Substring(0, 20);
                    if (String.IsNullOrEmpty(str3))
                        str3 = "88888888888888888888";
                    return str3;
                }
            
            }
            catch(Exception ex)
            {
                // Both forms fall back to a fixed value of their usual length, 32 characters for
                // full and 20 for short, so callers always receive a string.
                if (full)
                {
                    return "00000000000000000000000000000000";//指纹返回一个特定值，后续取不到就改变方式
                }
                else
                {
                    return "99999999999999999999";
                }
            }
        }

        /// <summary>
        /// A failed registry write is only logged, so the fingerprint is still returned but
        /// computed again in the next process.
        /// </summary>
        private static void SaveFingerPrint(String guid)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Hardware_KEY))
				{
					key.SetValue("hash", guid);
				}
            }
            catch (Exception ex)
            {
				Logger.e(ex.ToString());
            }
        }

        /// <summary>
        /// Returns "" when the key is missing, and a missing "hash" value converts to an empty or
        /// null string; either one makes FingerPrint compute the fingerprint.
        /// </summary>
        private static string GetHardware()
        {
            using (RegistryKey key = My.MyProject.Computer.Registry.CurrentUser.OpenSubKey(Hardware_KEY))
            {
                if (key != null)
                {
                    return Conversions.ToString(key.GetValue("hash"));
                }
            }
            return "";
        }
	}
}
