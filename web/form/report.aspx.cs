using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


public class Form_report : System.Web.UI.Page
{
    /// <summary>
    /// Runs on every request, postbacks included, because nothing here checks IsPostBack.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {

        // A new ZENTERENUser instance is created per request and not kept afterwards.
        ZENTERENUnits.ZENTERENUser users = new ZENTERENUnits.ZENTERENUser();
        users.checkUserLogin(true);
    }
}
