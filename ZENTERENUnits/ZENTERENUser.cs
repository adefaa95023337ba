using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Xml;

namespace ZENTERENUnits
{
    /// <summary>
    /// Sign-in, accounts and the limits of the user's group.
    /// </summary>
    public class ZENTERENUser
    {
        /// <summary>The signed-in user's id; a visitor not signed in is sent to the sign-in page.</summary>
        public int checkUserLogin()
        {
            return checkUserLogin(true);
        }

        /// <summary>
        /// The signed-in user's id (Session UID5). For a visitor not signed in: with isEnd the
        /// request ends with a redirect to the sign-in page ../user/default.aspx; without, 0.
        /// </summary>
        public int checkUserLogin(bool isEnd)
        {
            HttpContext c = HttpContext.Current;
            // Session is null in requests that run without session state.
            if (c.Session != null && c.Session["UID5"] != null)
            {
                return Convert.ToInt32(c.Session["UID5"]);
            }
            if (isEnd)
            {
                // Passing true ends the response, so 0 is returned only when isEnd is false.
                c.Response.Redirect("../user/default.aspx", true);
            }
            return 0;
        }

        /// <summary>
        /// Signs in. Returns {user id, status}, status an index into "Login Success,Not User,PWD Error,
        /// Deled,Disabled,Group Disabled,Expire". PassWord is compared as stored when isHashed, else its MD5.
        /// On success fills Session UID5, GID5, LimitContent5, DID5 and cookie UserName5.
        /// </summary>
        public int[] UserLogin(string UserName, string PassWord, bool isHashed)
        {
            DataRow user = findUser(UserName);
            if (user == null) return new int[] { 0, 1 };
            int UID = Convert.ToInt32(user["UID"]);
            // The password is checked before the status, so a wrong password reports 2 even for a
            // deleted or disabled user.
            if (user["PassWord"].ToString() != (isHashed ? PassWord : tools.MD5(PassWord))) return new int[] { UID, 2 };
            string status = user["Status"].ToString();
            // Status 2 is deleted; anything other than 1 counts as disabled.
            if (status == "2") return new int[] { UID, 3 };
            if (status != "1") return new int[] { UID, 4 };
            DataTable group = SqlHelper.Query("SELECT TOP 1 Status,LimitContent FROM UserGroup WHERE GID=@GID",
                new OleDbParameter[] { new OleDbParameter("@GID", Convert.ToInt32(user["GID"])) }).Tables[0];
            if (group.Rows.Count == 0 || group.Rows[0]["Status"].ToString() != "1") return new int[] { UID, 5 };
            // A null or empty ExpireDate never expires.
            if (user["ExpireDate"] != DBNull.Value && user["ExpireDate"].ToString() != "" && Convert.ToDateTime(user["ExpireDate"]) < DateTime.Now)
                return new int[] { UID, 6 };

            HttpContext c = HttpContext.Current;
            // Session values are stored as strings; checkUserLogin converts them back.
            c.Session["UID5"] = UID.ToString();
            c.Session["GID5"] = user["GID"].ToString();
            c.Session["LimitContent5"] = group.Rows[0]["LimitContent"].ToString();
            c.Session["DID5"] = user["DID"].ToString();
            tools.responseCookies("UserName5", user["UserName"].ToString());
            SqlHelper.ExecuteSql("UPDATE UT SET LastLoginDate=@LastLoginDate,LoginNum=LoginNum+1 WHERE UID=@UID",
                new OleDbParameter[] { new OleDbParameter("@LastLoginDate", DateTime.Now.ToString()), new OleDbParameter("@UID", UID) });
            return new int[] { UID, 0 };
        }

        /// <summary>
        /// Adds a user to group GID. Returns an index into "Reg Success,Repleat,,Not Reg,UserNum Overflow":
        /// 1 the name is taken, 3 the group is missing or disabled, 4 the group's UserNum (0 = no limit) is reached.
        /// </summary>
        public int newUser(string UserName, string PassWord, bool isHashed, string Name, string Email, int GID, int DID, DateTime? ExpireDate)
        {
            // The name check ignores case, so "Bob" blocks "bob".
            if (findUser(UserName) != null) return 1;
            DataTable group = SqlHelper.Query("SELECT TOP 1 Status,UserNum FROM UserGroup WHERE GID=@GID",
                new OleDbParameter[] { new OleDbParameter("@GID", GID) }).Tables[0];
            if (group.Rows.Count == 0 || group.Rows[0]["Status"].ToString() != "1") return 3;
            int max = Convert.ToInt32(group.Rows[0]["UserNum"]);
            // Users with Status 2 are not counted. Example: UserNum 10 with 10 such users returns
            // 4.
            if (max > 0 && Convert.ToInt32(SqlHelper.Query("SELECT COUNT(1) FROM UT WHERE GID=@GID AND Status<>2",
                new OleDbParameter[] { new OleDbParameter("@GID", GID) }).Tables[0].Rows[0][0]) >= max) return 4;
            SqlHelper.ExecuteSql("INSERT INTO UT(UserName,PassWord,GID,DID,Status,RegDate,ExpireDate,LoginNum,Name,Email) VALUES(@UserName,@PassWord,@GID,@DID,1,@RegDate,@ExpireDate,0,@Name,@Email)",
                new OleDbParameter[] {
                    new OleDbParameter("@UserName", UserName),
                    new OleDbParameter("@PassWord", isHashed ? PassWord : tools.MD5(PassWord)),
                    new OleDbParameter("@GID", GID),
                    new OleDbParameter("@DID", DID),
                    new OleDbParameter("@RegDate", DateTime.Now.ToString()),
                    new OleDbParameter("@ExpireDate", ExpireDate.HasValue ? (object)ExpireDate.Value.ToString() : DBNull.Value),
                    new OleDbParameter("@Name", Name),
                    new OleDbParameter("@Email", Email) });
            // The user's folder, where createform and upload write its surveys and files.
            System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/form/ud/u" + findUser(UserName)["UID"] + "/clientres"));
            return 0;
        }

        /// <summary>
        /// Checks item of module against the group's limit content: {"true"|"false", message}.
        /// The administrator always passes. limit.config (sLimit) gives the item's type and name:
        /// Premit passes when the group's value is 1; Count (the caller passes how many there are
        /// before adding one) passes while value is below the group's number; Num (the caller passes
        /// the number asked for) passes up to it. No caller sets flag; it changes nothing.
        /// </summary>
        public string[] checkLimit(string sLimit, string limitContent, string module, string item, string value, bool isAdmin, bool flag)
        {
            if (isAdmin) return new string[] { "true", "" };
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sLimit);
            // module and item must name an entry in sLimit, or def is null.
            XmlElement def = (XmlElement)doc.SelectSingleNode("Root/Module[@Name='" + module + "']/Item[@Name='" + item + "']");
            string type = def.GetAttribute("Type");
            string mine = getLimitValue(limitContent, module, item);
            if (type == "Premit")
            {
                return mine == "1" ? new string[] { "true", "" } : new string[] { "false", "没有权限：" + def.GetAttribute("Text") };
            }
            int limit;
            // An empty or non-numeric value leaves limit 0, so Count fails for any value of 0 or
            // more.
            int.TryParse(mine, out limit);
            int v = Convert.ToInt32(value);
            // Example: with limit 5, Count passes 4 but not 5; Num passes 5.
            if (type == "Count" ? v < limit : v <= limit) return new string[] { "true", "" };
            return new string[] { "false", "超出限制：" + def.GetAttribute("Text") + "最多" + limit };
        }

        /// <summary>The group's value of item in module (an attribute of the module's element); "" when absent.</summary>
        public string getLimitValue(string limitContent, string module, string item)
        {
            XmlDocument doc = new XmlDocument();
            // The wrapper lets limitContent hold several sibling module elements.
            doc.LoadXml("<R>" + limitContent + "</R>");
            // The indexer takes the first child element with that name.
            XmlElement e = doc.DocumentElement[module];
            return e == null ? "" : e.GetAttribute(item);
        }

        /// <summary>RunData.RunContent ("subject|body") of the given type and name; "" when none.</summary>
        public string getRunData(int RunType, string RunName)
        {
            DataTable dt = SqlHelper.Query("SELECT TOP 1 RunContent FROM RunData WHERE RunType=@RunType AND RunName=@RunName",
                new OleDbParameter[] { new OleDbParameter("@RunType", RunType), new OleDbParameter("@RunName", RunName) }).Tables[0];
            return dt.Rows.Count == 0 ? "" : dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// The user's account, "UserName;Name;Email;GroupName;DepName;RegDate;ExpireDate;LastLoginDate;LoginNum",
        /// each part escaped for a single-quoted script string.
        /// </summary>
        public string getMyAccount(int UID)
        {
            DataTable dt = SqlHelper.Query("SELECT TOP 1 UT.UserName,UT.Name,UT.Email,UserGroup.GroupName,Dep.DepName,UT.RegDate,UT.ExpireDate,UT.LastLoginDate,UT.LoginNum"
                + " FROM (UT LEFT JOIN UserGroup ON UT.GID=UserGroup.GID) LEFT JOIN Dep ON UT.DID=Dep.DID WHERE UT.UID=@UID",
                new OleDbParameter[] { new OleDbParameter("@UID", UID) }).Tables[0];
            if (dt.Rows.Count == 0) return "";
            string[] parts = new string[dt.Columns.Count];
            for (int i = 0; i < parts.Length; i++)
            {
                // Semicolons become commas so the join separator stays unambiguous.
                parts[i] = HttpUtility.JavaScriptStringEncode(dt.Rows[0][i].ToString().Replace(";", ","));
            }
            return string.Join(";", parts);
        }

        /// <summary>The UT row whose UserName equals name, case ignored; null when none.</summary>
        private DataRow findUser(string name)
        {
            // LIKE finds the candidates without regard to case; the loop keeps the exact name only.
            DataTable dt = SqlHelper.Query("SELECT UID,UserName,PassWord,GID,DID,Status,ExpireDate FROM UT WHERE UserName LIKE @UserName",
                new OleDbParameter[] { new OleDbParameter("@UserName", name) }).Tables[0];
            // A name containing % or _ matches extra rows in LIKE; only an equal name is returned,
            // the first when several differ only in case.
            foreach (DataRow r in dt.Rows)
            {
                if (string.Equals(r["UserName"].ToString(), name, StringComparison.OrdinalIgnoreCase)) return r;
            }
            return null;
        }
    }
}
