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
        string checkcode = Request.Form["usecc"];
        if (checkcode == "yes")
        {
            string CheckCode = ZENTERENUnits.tools.readCookies("CheckCode");
            ZENTERENUnits.tools.responseCookies("CheckCode", "");
            if (textCheckCode != CheckCode)
            {
                ZENTERENUnits.tools.sendErrorXML("7");
            }
        }
        ZENTERENUnits.ZENTERENUser user1 = new ZENTERENUnits.ZENTERENUser();
        int[] userStatus = user1.UserLogin(textUserName, textPassWord, false);
        string msg = userStatus[1].ToString();
        ZENTERENUnits.tools.sendErrorXML(msg);
    }
}
