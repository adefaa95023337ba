/*
 * Builds an XML reply for a logged-in user by splicing that user's session limit content and a
 * soft-limit value into the shared limit document.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

public partial class Form_getMyLimit : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUnits.ZENTERENUser user = new ZENTERENUnits.ZENTERENUser();
        int userId = user.checkUserLogin(false);
        // A zero user id stops the response, so nothing is written.
        if (userId == 0) Response.End();
        string OQSSlimit = ZENTERENUnits.ZENTERENApp.sLimit;
        // Dropping the last 7 characters removes the closing root tag, which is appended again
        // after the new elements.
        string MyLimit = OQSSlimit.Substring(0, OQSSlimit.Length - 7) + "<MyLimit IsAdmin='" + Convert.ToString(Session["GID5"].ToString() == "1") + "'>" + Session["LimitContent5"].ToString() + "</MyLimit>" + "<Soft>" + ZENTERENUnits.ZENTERENApp.sSoftLimit + "</Soft>" + "</Root>";
        ZENTERENUnits.tools.writeXMLStr(MyLimit);
    }
}
