/*
 * On page load, calls checkUserLogin(true) on a new ZENTERENUser and keeps its integer result, as
 * text, in sClientJs.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Form_fe : System.Web.UI.Page
{
    /// <summary>
    /// Empty until Page_Load assigns it.
    /// </summary>
    public string sClientJs = "";
    
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUnits.ZENTERENUser oUser = new ZENTERENUnits.ZENTERENUser();
        int iUserLogin = oUser.checkUserLogin(true);

        sClientJs = iUserLogin.ToString();        
    }
}
