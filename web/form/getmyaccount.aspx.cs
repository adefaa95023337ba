/*
 * On each page load, reads the logged-in user's account text and wraps it in a JavaScript
 * statement stored in sClientJs.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ZENTERENUnits;

public partial class Form_getMyAccount : System.Web.UI.Page
{
    public string sClientJs = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUser zenterenUser = new ZENTERENUser();
        int userId = zenterenUser.checkUserLogin(true);
        string account=zenterenUser.getMyAccount(userId);
        // For example, account "a;b" yields $Acc.Account='a;b'.split(';'); which sets a two-entry
        // array.
        sClientJs = "$Acc.Account='"+account+"'.split(';');";
    }
}
