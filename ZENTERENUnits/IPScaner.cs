using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web;

namespace ZENTERENUnits
{
    /// <summary>
    /// Finds the area of a visitor's IP in IP.dat and applies a survey's IP-area rule.
    /// </summary>
    public class IPScaner
    {
        /// <summary>
        /// sIPArea is the survey's IPArea rule: 'W' then areas separated by '|' allows only visitors whose area holds
        /// one of them (else error.aspx code 106); any other first character refuses visitors whose area holds one
        /// of them (code 107). Example: "WPrivate network|Loopback", "BLoopback".
        /// </summary>
        public void IPScreening(string sIPArea, string sIPDataPath, string sIP)
        {
            string sArea = getIPArea(sIPDataPath, sIP);
            // sIPArea must hold at least one character. Only that first character decides between
            // allow-list and block-list.
            bool isWhite = sIPArea.Substring(0, 1) == "W";
            bool isFound = false;
            foreach (string sRule in sIPArea.Substring(1).Split('|'))
            {
                // Empty entries from "||" or a trailing '|' are skipped, since every area contains
                // "". Matching is a case-insensitive substring test.
                if (sRule != "" && sArea.IndexOf(sRule, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    isFound = true;
                    break;
                }
            }
            // Redirect when an allow-list finds no match, or when a block-list finds one.
            if (isWhite != isFound)
            {
                HttpContext.Current.Response.Redirect(VirtualPathUtility.ToAbsolute("~/form/error.aspx") + "?code=" + (isWhite ? "106" : "107"));
            }
        }

        /// <summary>
        /// The area of the first line "startIP,endIP,area" of IP.dat whose range holds the IPv4 address sIP; "" when
        /// none does or sIP is not IPv4.
        /// </summary>
        private string getIPArea(string sIPDataPath, string sIP)
        {
            long ip = toNumber(sIP);
            if (ip < 0)
                return "";
            foreach (string line in File.ReadAllLines(sIPDataPath))
            {
                string[] part = line.Split(new char[] { ',' }, 3);
                // Splitting into at most three parts lets the area itself contain commas. A line
                // whose end bound does not parse gets -1 and never matches.
                if (part.Length == 3 && toNumber(part[0]) <= ip && ip <= toNumber(part[1]))
                    return part[2].Trim();
            }
            return "";
        }

        private static long toNumber(string sIP)
        {
            IPAddress address;
            if (sIP == null || !IPAddress.TryParse(sIP.Trim(), out address))
                return -1;
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            if (address.AddressFamily != AddressFamily.InterNetwork)
                return -1;
            byte[] b = address.GetAddressBytes();
            return ((long)b[0] << 24) | ((long)b[1] << 16) | ((long)b[2] << 8) | b[3];
        }
    }
}
