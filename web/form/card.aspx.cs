/*
 * An ASP.NET page that exposes the request's profile and application instance as properties; its
 * load handler does nothing.
 */
using System;
using System.Web.UI;
using System.Data.SqlClient;
using System.Web.Security;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Profile;
using System.Web.SessionState;

/// <summary>
/// IRequiresSessionState gives this page read-write session access.
/// </summary>
public class Form_card : System.Web.UI.Page, IRequiresSessionState
{
    protected DefaultProfile Profile
    {
        get
        {
            // The cast throws if the profile is not a DefaultProfile.
            return (DefaultProfile)Context.Profile;
        }
    }

    protected HttpApplication ApplicationInstance
    {
        get
        {
            return Context.ApplicationInstance;
        }
    }

    protected void Page_Load(Object sender, EventArgs e)
    {
    }
}
