/*
 * Handles a posted login form: when usecc is "yes" it compares the submitted check code with a
 * cookie, then attempts the login and reports a status code from UserLogin.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class User_SubmitLogin :  System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string textUserName = Request.Form["UserName"].Trim();
        string textPassWord = Request.Form["PassWord"].Trim();
        string textCheckCode = Request.Form["CheckCode"].Trim();
        string useCheckCode = Request.Form["usecc"];
        if (useCheckCode == "yes")
        {
            string cookieCheckCode = ZENTERENUnits.tools.readCookies("CheckCode");
            // Clearing the cookie right after reading it keeps the old code from matching a later
            // post.
            ZENTERENUnits.tools.responseCookies("CheckCode", "");
            if (textCheckCode != cookieCheckCode)
            {
                ZENTERENUnits.tools.sendErrorXML("7");
            }
        }
        ZENTERENUnits.ZENTERENUser user = new ZENTERENUnits.ZENTERENUser();
        int[] userStatus = user.UserLogin(textUserName, textPassWord, false);
        // Only element 1 of the returned status array is reported.
        ZENTERENUnits.tools.sendErrorXML(userStatus[1].ToString());
    }
}
