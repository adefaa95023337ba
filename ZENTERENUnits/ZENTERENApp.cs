using System;
using System.IO;
using System.Web;

namespace ZENTERENUnits
{
    /// <summary>
    /// Site-wide state: the licence of the configured Key, the system limits and the backup token.
    /// </summary>
    public static class ZENTERENApp
    {
        /// <summary>True when the licence service accepts the Key setting (here it never does).</summary>
        public static bool Normal = LicenceService.Check(tools.getWebConfigKeyContent("Key")) != null;

        /// <summary>Token that getbackupfilelist hands out with the backup list; logout clears it.</summary>
        public static string sAdmin = "";

        /// <summary>The features the licence grants, comma separated; "" when refused.</summary>
        public static string sSoftLimit
        {
            // Unlike Normal, which is set once when the class is first used, this calls
            // LicenceService.Check again on every read.
            get { return LicenceService.Check(tools.getWebConfigKeyContent("Key")) ?? ""; }
        }

        /// <summary>True when the licence grants feature name.</summary>
        public static bool checkSoftLimit(string name)
        {
            // Names must match exactly and case-sensitively. Example: "Export,Quota" grants
            // "Quota", but "Export, Quota" does not, because of the space. Empty entries, as in
            // "a,,b", are dropped.
            return Array.IndexOf(sSoftLimit.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), name) >= 0;
        }

        /// <summary>
        /// The text of the system limits file named by the Limit setting (a Windows path, as setup
        /// writes it), or limit.config at the site root when the setting is empty.
        /// </summary>
        public static string sLimit
        {
            get
            {
                string path = tools.getWebConfigKeyContent("Limit");
                if (path == "") path = Path.Combine(HttpRuntime.AppDomainAppPath, "limit.config");
                // The backslash swap lets a Windows-style setting work where the separator is '/'.
                // A missing file throws. TrimEnd drops trailing newlines and spaces.
                return File.ReadAllText(path.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd();
            }
        }
    }
}
