/*
 * Changes the logged-in user's password: hashes the posted old and new passwords, checks the
 * cookie's user name and the old hash against the stored row for that UID, then stores the new
 * hash on a match. The result is written back as OK, Error or Empty, or as an empty string when no
 * row is found.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Form_ModifyPWD : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string resultCode = "";

        ZENTERENUnits.ZENTERENUser userClass = new ZENTERENUnits.ZENTERENUser();
        int UID = userClass.checkUserLogin(true);
        string OldUserName = ZENTERENUnits.tools.readCookies("UserName5").ToLower();
        string OldPassWord = Request.Form["PWD"];
        string NewPassWord = Request.Form["NewPWD"];

        if (OldUserName != "" && OldPassWord != "" && NewPassWord != "")
        {
            // Hashed first because the stored PassWord value is compared against, and replaced by,
            // this MD5 form.
            OldPassWord = ZENTERENUnits.tools.MD5(OldPassWord);
            NewPassWord = ZENTERENUnits.tools.MD5(NewPassWord);

            DataTable oldUserInfo = ZENTERENUnits.SqlHelper.Query("SELECT TOP 1 UserName,PassWord FROM UT WHERE UID=" + UID.ToString()).Tables[0];
            if (oldUserInfo.Rows.Count == 1)
            {
                // User names are compared case-insensitively, while password hashes must match
                // exactly.
                if (OldUserName == oldUserInfo.Rows[0]["UserName"].ToString().ToLower() && OldPassWord == oldUserInfo.Rows[0]["PassWord"].ToString())
                { ZENTERENUnits.SqlHelper.ExecuteSql("UPDATE UT SET PassWord='" + NewPassWord + "' WHERE UID=" + UID.ToString()); resultCode = "OK"; }
                else
                { resultCode = "Error"; }
            }
        }
        else
        { resultCode = "Empty"; }

        ZENTERENUnits.tools.writeMessage(resultCode);
    }
}
