using System;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Configuration;

namespace ZENTERENUnits
{
    /// <summary>
    /// Helpers for the pages: answers that end the request, cookies, sign-in checks, settings.
    /// </summary>
    public static class tools
    {
        /// <summary>Writes an XML answer and ends the request.</summary>
        public static void writeXMLStr(string sXML)
        {
            HttpResponse r = HttpContext.Current.Response;
            r.ContentType = "text/xml";
            r.Charset = "utf-8";
            r.Write(sXML);
            // Response.End aborts the thread, so nothing after a call to any of these helpers runs
            // in the page.
            r.End();
        }

        /// <summary>Writes a text answer and ends the request.</summary>
        public static void writeMessage(string sMessage)
        {
            HttpContext.Current.Response.Write(sMessage);
            HttpContext.Current.Response.End();
        }

        /// <summary>Answers &lt;R&gt;code&lt;/R&gt; and ends the request.</summary>
        public static void sendErrorXML(string code)
        {
            // The code is inserted unescaped, so it must not hold '<' or '&'.
            writeXMLStr("<R>" + code + "</R>");
        }

        /// <summary>The cookie's value as responseCookies stored it; "" when there is none.</summary>
        public static string readCookies(string name)
        {
            HttpCookie c = HttpContext.Current.Request.Cookies[name];
            // Undoes responseCookies' encoding: a stored "a%20b" reads back as "a b".
            return c == null || c.Value == null ? "" : Uri.UnescapeDataString(c.Value);
        }

        /// <summary>
        /// Sets a cookie. Characters a cookie can't carry (non-ASCII, space, ';', ',', '%') are
        /// %-encoded, so plain values such as URLs and codes stay as they are.
        /// </summary>
        public static void responseCookies(string name, string value)
        {
            // EscapeUriString leaves ';' and ',' alone, and either would split the cookie, so they
            // are encoded by hand. "a;b c" is stored as "a%3Bb%20c".
            HttpContext.Current.Response.Cookies.Set(new HttpCookie(name, Uri.EscapeUriString(value).Replace(";", "%3B").Replace(",", "%2C")));
        }

        /// <summary>Removes one cookie from the browser.</summary>
        public static void clearSingleCookies(string name)
        {
            HttpCookie c = new HttpCookie(name, "");
            // An expiry in the past makes the browser drop the cookie.
            c.Expires = DateTime.Now.AddYears(-1);
            HttpContext.Current.Response.Cookies.Set(c);
        }

        /// <summary>Removes every cookie the browser sent.</summary>
        public static void clearAllCookies()
        {
            // Only cookies the request carried are cleared. Ones set earlier in this response
            // stay.
            foreach (string name in HttpContext.Current.Request.Cookies.AllKeys)
            {
                clearSingleCookies(name);
            }
        }

        /// <summary>Lets only the administrator group (Session GID5 "1") go on; anyone else gets &lt;R&gt;Not Admin&lt;/R&gt;.</summary>
        public static void checkAdmin()
        {
            HttpContext c = HttpContext.Current;
            // A page without session state, or a missing GID5 (Convert.ToString of null gives ""),
            // counts as not admin.
            if (c.Session == null || Convert.ToString(c.Session["GID5"]) != "1")
            {
                // This ends the request, so the caller needs no check of its own.
                writeXMLStr("<R>Not Admin</R>");
            }
        }

        /// <summary>True when the post comes from a page of this site (the Referer's host is the request's host).</summary>
        public static bool checkSubmitSource()
        {
            HttpRequest r = HttpContext.Current.Request;
            // A missing Referer gives false. Only hosts are compared, so the port and scheme don't
            // matter.
            return r.UrlReferrer != null && string.Equals(r.UrlReferrer.Host, r.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True when survey FID belongs to user UID.</summary>
        public static bool checkFormAtUser(int FID, int UID)
        {
            return SqlHelper.Query("SELECT TOP 1 FID FROM Form WHERE FID=@FID AND UID=@UID",
                new OleDbParameter[] { new OleDbParameter("@FID", FID), new OleDbParameter("@UID", UID) }).Tables[0].Rows.Count > 0;
        }

        /// <summary>The appSettings value of key, read from web.config as it is now; "" when missing.</summary>
        public static string getWebConfigKeyContent(string key)
        {
            // The file is opened on every call, so an edited web.config counts at once, at the
            // cost of a read per call.
            KeyValueConfigurationElement e = WebConfigurationManager.OpenWebConfiguration(HttpRuntime.AppDomainAppVirtualPath).AppSettings.Settings[key];
            return e == null || e.Value == null ? "" : e.Value;
        }

        /// <summary>MD5 of the UTF-8 bytes as 32 upper-case hex digits.</summary>
        public static string MD5(string s)
        {
            byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s));
            // BitConverter gives "AB-CD-…". With the dashes removed, 16 bytes make 32 characters.
            return BitConverter.ToString(hash).Replace("-", "");
        }

        /// <summary>
        /// Sends a PNG image of the check code (a random 4-digit one when code is empty) and keeps
        /// the code in cookie CheckCode. The caller ends the response.
        /// </summary>
        public static void CreateCheckCodeImage(string code)
        {
            Random rnd = new Random();
            if (code == "")
            {
                // Next(10000) is 0..9999. "0000" pads it, so 42 becomes "0042".
                code = rnd.Next(10000).ToString("0000");
            }
            // The cookie is set before drawing. ClearContent below clears only the body, so the
            // cookie header survives it.
            responseCookies("CheckCode", code);
            // 14 px per character plus a 6 px margin: four digits give a 62×24 image.
            using (Bitmap image = new Bitmap(code.Length * 14 + 6, 24))
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 13, FontStyle.Bold, GraphicsUnit.Pixel))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                for (int i = 0; i < 6; i++)
                {
                    g.DrawLine(Pens.Silver, rnd.Next(image.Width), rnd.Next(image.Height), rnd.Next(image.Width), rnd.Next(image.Height));
                }
                for (int i = 0; i < code.Length; i++)
                {
                    // The x step of 14 matches the width above. y wanders between 2 and 6 px.
                    g.DrawString(code[i].ToString(), font, Brushes.DarkBlue, 3 + i * 14, 2 + rnd.Next(5));
                }
                image.Save(ms, ImageFormat.Png);
                HttpResponse r = HttpContext.Current.Response;
                r.ClearContent();
                r.ContentType = "image/png";
                r.BinaryWrite(ms.ToArray());
            }
        }
    }
}
