/*
 * Serves a posted delete request for form data. It checks the user's login and a "DataList"/"Del"
 * permission from session values, writes an empty R element when refused, and otherwise passes the
 * posted XMLData and FID to delData and writes the result.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;


public partial class Form_deldata : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUnits.ZENTERENUser objUser = new ZENTERENUnits.ZENTERENUser();
        int iUserID = objUser.checkUserLogin(true);
        String[] sRslt = new String[2];
        sRslt = objUser.checkLimit(ZENTERENUnits.ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "DataList", "Del", "", (Session["GID5"].ToString() == "1"), false);

        // Only the exact string "true" in the first slot grants access.
        if (sRslt[0] != "true")
        {
            ZENTERENUnits.tools.writeXMLStr("<R></R>");
            return;
        }
        String sData = Request.Form["XMLData"];
        // A missing FID becomes 0, and non-numeric text throws a FormatException.
        int iFId = Convert.ToInt32(Request.Form["FID"]);
        ZENTERENUnits.FormStatistics objStat = new ZENTERENUnits.FormStatistics();
        // The user ID from the login check goes along with the form ID and XML payload.
        ZENTERENUnits.tools.writeXMLStr(objStat.delData(iFId, iUserID, sData).ToString());
    }
}
