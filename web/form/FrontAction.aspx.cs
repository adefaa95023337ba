using System;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.Profile;

public class Form_FrontAction : System.Web.UI.Page, IRequiresSessionState
{
    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)(Context.Profile); }
    }

    protected System.Web.HttpApplication ApplicationInstance
    {
        get { return this.Context.ApplicationInstance; }
    }

    /// <summary>
    /// Filled from the fronturl cookie on each load, for the page markup to use.
    /// </summary>
    public string sURL = "";
    public string sClientJs = "";

    protected void Page_Load(object sender,EventArgs  e)
    {   
        //确保已经行使URL认证
        if (Request.Cookies["fronturl"] == null)
        {
            // Without the cookie the request goes to the error page with code 113 and processing
            // stops, so the cookie read below never sees null.
            Response.Redirect("error.aspx?code=113");
            Response.End();
        }

        sURL = Request.Cookies["fronturl"].Value.ToString();

        string t = Request.QueryString["t"];
        string m = Request.QueryString["m"];

        // Each query value is JavaScript-escaped before being placed inside single quotes, e.g.
        // t=it's gives t='it\'s';.
        sClientJs = "t='" + System.Web.HttpUtility.JavaScriptStringEncode(t) + "';m='" + System.Web.HttpUtility.JavaScriptStringEncode(m) + "';";
    }
}
