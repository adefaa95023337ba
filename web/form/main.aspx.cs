/*
 * Loads the main page: checks the login, hands the user id and cookie-held name to client script,
 * sets the logo from config, and shows Soft only when ZENTERENApp.Normal is false.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.Common;
using ZENTERENUnits;

public class Form_Main : System.Web.UI.Page, IRequiresSessionState
{
    protected HtmlImage LogoImg;
    protected HtmlGenericControl Soft;

    public string sClientJs = "";

    protected void Page_Load(object sender, System.EventArgs e)
    {
        ZENTERENUser oUser = new ZENTERENUser();
        int iUser = oUser.checkUserLogin(true);
        // The encoded cookie value keeps any quotes from ending the JavaScript string literal.
        sClientJs = "$M.UID=" + iUser.ToString() + ";$M.UN='" + HttpUtility.JavaScriptStringEncode(tools.readCookies("UserName5")) + "';";
        LogoImg.Src = tools.getWebConfigKeyContent("Logo");
        Soft.Style.Value = "display:"+(ZENTERENApp.Normal?"none":"block");
        Soft.InnerHtml += "点击进入注册";
    }
}
