/*
 * Exercises the logging stack end to end. The file Log writes a version header and timestamped
 * lines that name the calling class and method. The static Logger encodes each message, and two
 * LogHelper classes hand their calls to static delegates. Further tests cover the hardware
 * fingerprint, disk info read from the app config, and embedded assembly lookups. Tests that set
 * delegates or the config file restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Zenvitor.CommUtilities.Tests
{
    public class LoggingTests
    {
        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), "zv-" + Guid.NewGuid().ToString("N") + ".log");
        }

        [Fact]
        public void LogWritesHeaderAndCallerLines()
        {
            string file = TempFile();
            Log log = new Log(file, "1.2.3");
            log.i("started");
            log.w("careful");
            log.e(new InvalidOperationException("broken"));
            log.newLine();
            log.e("Cls", "Fn", "explicit");
            string[] lines = File.ReadAllLines(file);
            Assert.Contains(lines, l => l.EndsWith("Version: 1.2.3"));
            // The expected layout is yyyy/MM/dd HH:mm:ss.fff, then the level tag, then the bare
            // class name and method joined by ::, with the message last.
            Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3} : INFO : LoggingTests::LogWritesHeaderAndCallerLines: started$", lines.First(l => l.EndsWith("started")));
            Assert.Contains(lines, l => l.Contains(" : WARN : LoggingTests::LogWritesHeaderAndCallerLines: careful"));
            Assert.Contains(lines, l => l.Contains(" : ERRO : LoggingTests::LogWritesHeaderAndCallerLines: System.InvalidOperationException: broken"));
            Assert.Contains(lines, l => l.EndsWith(" : ERRO : Cls::Fn: explicit"));
            // The empty line written by newLine is expected to be the second to last line of the
            // file.
            Assert.Equal("", lines[lines.Length - 2]);

            // 4 * 1024 * 1024 + 1 = 4,194,305 bytes. A new Log on a file past 4 MiB is expected to
            // start the file over, leaving under 4096 bytes that hold the new version header.
            File.WriteAllBytes(file, new byte[4 * 1024 * 1024 + 1]);
            new Log(file, "1.2.4");
            Assert.True(new FileInfo(file).Length < 4096);
            Assert.Contains("Version: 1.2.4", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void LoggerEncryptsEachLine()
        {
            Logger.i("plain text to hide");
            Logger.e(new ArgumentException("bad argument"));
            string[] lines = File.ReadAllLines(Config.CommUtilitiesLogFile);
            // Only INFO or ERRO lines carrying the ++ marker are decoded. The decoded text may
            // have a prefix before the message, so the checks use EndsWith and Contains.
            string[] texts = lines.Select(l => Regex.Match(l, @" : (?:INFO|ERRO) : \+\+(.*)$")).Where(m => m.Success)
                .Select(m => Utils.DESDecode(m.Groups[1].Value, "")).ToArray();
            Assert.Contains(texts, t => t.EndsWith("plain text to hide"));
            Assert.Contains(texts, t => t.Contains("System.ArgumentException: bad argument"));
            Assert.DoesNotContain(lines, l => l.Contains("plain text to hide"));
        }

        [Fact]
        public void LogHelpersForwardToTheirDelegates()
        {
            List<string> seen = new List<string>();
            // The two helpers use different delegate shapes. The Services one gets a level tag and
            // a caller-prefixed text. The Base.V2 one gets the level name, the function and the
            // text separately.
            Services.Helper.LogHelper.logWrite = (level, text) => seen.Add(level + "|" + text);
            Base.V2.LogHelper.logWrite = (level, fn, text) => seen.Add(level + "|" + fn + "|" + text);
            try
            {
                Services.Helper.LogHelper.Log.i("hello");
                Services.Helper.LogHelper.Log.w("A", "B", "warned");
                Base.V2.LogHelper.Warning("Fn", "data");
                Base.V2.LogHelper.Error("Fn", "oops");
            }
            finally
            {
                Services.Helper.LogHelper.logWrite = null;
                Base.V2.LogHelper.logWrite = null;
            }
            // With the delegate cleared, Info must not throw and adds nothing to the list.
            Base.V2.LogHelper.Info("Fn", "nobody listens");
            Assert.Equal(new[] { "INFO|LoggingTests::LogHelpersForwardToTheirDelegates: hello", "WARN|A::B: warned", "Warning|Fn|data", "Error|Fn|oops" }, seen.ToArray());
            // ToJson leaves out properties whose value is null, so b is absent.
            Assert.Equal("{\"a\":1}", Services.Helper.JsonExtensions.ToJson(new { a = 1, b = (string)null }));
        }

        [Fact]
        public void FingerPrintIsStableAndStored()
        {
            string first = HardwareInfo.FingerPrint();
            Assert.Matches("^[0-9a-f]{32}$", first);
            Assert.Equal(20, HardwareInfo.FingerPrint(true).Length);
            Assert.Equal(first, HardwareInfo.FingerPrint());

            // A later process starts with nothing cached and reads the saved value back.
            FieldInfo cached = typeof(HardwareInfo).GetField("m_fingerPrint", BindingFlags.NonPublic | BindingFlags.Static);
            // m_fingerPrint is found by name; if the field is renamed, GetField returns null and
            // this line throws a NullReferenceException.
            cached.SetValue(null, string.Empty);
            Assert.Equal(first, HardwareInfo.FingerPrint());
        }

        [Fact]
        public void DiskInfoComesFromConfigWhenPresent()
        {
            File.WriteAllText(Config.AppConfigFile, "[NativeInfo]\nDisk=" + Utils.EncryptString("{\"Model\":\"Disk-9\"}") + "\n");
            try
            {
                Assert.Equal("Disk-9", HardwareInfo.DiskInfo()["Model"]);
            }
            finally
            {
                File.Delete(Config.AppConfigFile);
            }
            // Once the config file is gone the result is empty, so DiskInfo reads the config on
            // each call rather than keeping the earlier answer.
            Assert.Empty(HardwareInfo.DiskInfo());
        }

        [Fact]
        public void EmbeddedAssemblyLookups()
        {
            // Assert.Throws demands exactly System.Exception, not a subclass, when the name is not
            // embedded.
            Exception ex = Assert.Throws<Exception>(() => EmbeddedAssembly.Load("Missing.Library.dll", "Missing.Library.dll"));
            Assert.Contains("Missing.Library.dll", ex.Message);
            Assert.Null(EmbeddedAssembly.Get("Unknown, Version=1.0.0.0"));
        }
    }
}
