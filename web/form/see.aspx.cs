/*
 * Code-behind page whose load handler only creates a ZENTERENUser and calls its checkUserLogin
 * with true.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.OleDb;

public partial class Form_see : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {


        ZENTERENUnits.ZENTERENUser oQSSuser = new ZENTERENUnits.ZENTERENUser();
        // This runs on every request, postbacks included, because no IsPostBack test guards it.
        oQSSuser.checkUserLogin(true);

    }
}
