/*
 * Logs the user out on load: blanks ZENTERENApp.sAdmin, calls tools.clearAllCookies, ends the
 * session, then redirects to default.aspx.
 */
using ZENTERENUnits;
using System;
using System.Configuration.Provider;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Web.UI.WebControls.WebParts;

public partial class User_logout : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENApp.sAdmin = "";
        tools.clearAllCookies();

        // Abandon only discards the session once the request ends, so Clear also empties its
        // values right away.
        Session.Abandon();
        Session.Clear();

        Response.Redirect("default.aspx");
    }
}
