using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Web;

[assembly: AssemblyVersion("5.0.0.0")]

namespace ZENTERENUnits
{
    /// <summary>
    /// Facts about the software and the machine it runs on.
    /// </summary>
    public class MyZENTERENSoft
    {
        /// <summary>
        /// &lt;R&gt;&lt;I&gt;..&lt;/I&gt;..&lt;/R&gt;, read by position: 0 machine name, 1 site title, 2 "edition|version",
        /// 3 server time, 4 server process start, 5 users, 6 surveys, 7 published surveys (5-7 empty until configured),
        /// 8 "CPU type|speed|cores" (type: model name, else the architecture; speed "" where the kernel does not tell it),
        /// 9 OS, 10 install path (ends with '\'), 11 free space of the install disk, 12 its size, 13 its format,
        /// 14 memory, 15 process memory, 16 64-bit process, 17 server account, 18 web server, 19 time zone, 20 culture,
        /// 21 runtime folder, 22 .NET version.
        /// </summary>
        public string getMySoftInfo()
        {
            // Needs a live request; outside one HttpContext.Current is null and this line throws
            // NullReferenceException.
            HttpRequest request = HttpContext.Current.Request;
            string sAppPath = HttpRuntime.AppDomainAppPath;
            // DriveInfo takes the root of the install path, so items 11 to 13 describe the whole
            // disk, not the site folder.
            DriveInfo drive = new DriveInfo(sAppPath);
            // Only the exact value "1" counts as configured. Anything else leaves items 5 to 7
            // empty without touching the database.
            bool isConfiged = tools.getWebConfigKeyContent("Configed") == "1";
            // readProcInfo opens the file without checking that it exists, so these reads need a
            // /proc file system.
            string[] cpu = readProcInfo("/proc/cpuinfo", "model name", "cpu MHz");
            string[] mem = readProcInfo("/proc/meminfo", "MemTotal");

            // Item 8 falls back to /proc/sys/kernel/arch only when no model name was found. Item
            // 14 takes the first token of MemTotal, which is in kB, times 1024: "2048 kB" gives
            // 2097152 bytes, shown as "2.0 MB".
            string[] items = new string[] {
                Environment.MachineName,
                tools.getWebConfigKeyContent("WebPageTitle"),
                (ZENTERENApp.Normal ? "Registered" : "Unregistered") + "|" + typeof(MyZENTERENSoft).Assembly.GetName().Version.ToString(2),
                DateTime.Now.ToString(),
                Process.GetCurrentProcess().StartTime.ToString(),
                isConfiged ? Convert.ToString(SqlHelper.GetSingle("SELECT COUNT(0) FROM UT WHERE Status<>2")) : "",
                isConfiged ? Convert.ToString(SqlHelper.GetSingle("SELECT COUNT(0) FROM Form")) : "",
                isConfiged ? Convert.ToString(SqlHelper.GetSingle("SELECT COUNT(0) FROM Form WHERE EditStatus=2")) : "",
                (cpu[0] != "" || !File.Exists("/proc/sys/kernel/arch") ? cpu[0] : File.ReadAllText("/proc/sys/kernel/arch").Trim()) + "|" + (cpu[1] == "" ? "" : cpu[1] + " MHz") + "|" + Environment.ProcessorCount.ToString(),
                Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " 64-bit" : " 32-bit"),
                sAppPath.Replace('/', '\\').TrimEnd('\\') + "\\",
                toSize(drive.AvailableFreeSpace),
                toSize(drive.TotalSize),
                drive.DriveFormat,
                mem[0] == "" ? "" : toSize(Convert.ToInt64(mem[0].Split(' ')[0]) * 1024),
                toSize(Process.GetCurrentProcess().WorkingSet64),
                Environment.Is64BitProcess.ToString(),
                Environment.UserName,
                request.ServerVariables["SERVER_SOFTWARE"],
                TimeZoneInfo.Local.Id,
                CultureInfo.CurrentCulture.DisplayName,
                System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(),
                Environment.Version.ToString()
            };
            StringBuilder sb = new StringBuilder("<R>");
            foreach (string item in items)
            {
                // Escape turns <, >, &, quotes and apostrophes into entities. A null item becomes
                // an empty element, so every later value keeps its position.
                sb.Append("<I>" + SecurityElement.Escape(item ?? "") + "</I>");
            }
            sb.Append("</R>");
            return sb.ToString();
        }

        /// <summary>
        /// The values of the first "key : value" line of each key in a /proc file ("" for a key not there).
        /// </summary>
        private static string[] readProcInfo(string sPath, params string[] keys)
        {
            // Keys that are never found stay "" rather than null, and "" is what the callers
            // compare against.
            string[] values = new string[keys.Length];
            for (int i = 0; i < keys.Length; i++)
                values[i] = "";
            foreach (string line in File.ReadAllLines(sPath))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                // The key is trimmed, so "model name\t: x" matches "model name". A key listed
                // twice in keys only ever fills its first slot.
                int i = Array.IndexOf(keys, line.Substring(0, colon).Trim());
                if (i >= 0 && values[i] == "")
                    values[i] = line.Substring(colon + 1).Trim();
            }
            return values;
        }

        private static string toSize(long bytes)
        {
            // Divides by 1048576 (1024 * 1024): 1572864 bytes gives "1.5 MB". The decimal
            // separator follows the current culture.
            return (bytes / 1048576.0).ToString("0.0") + " MB";
        }
    }
}
