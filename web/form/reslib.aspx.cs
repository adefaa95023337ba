/*
 * On each page load, a fresh ZENTERENUser instance runs checkUserLogin with the argument true.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Form_reslib : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUnits.ZENTERENUser u = new ZENTERENUnits.ZENTERENUser();
        u.checkUserLogin(true);
    }
}
