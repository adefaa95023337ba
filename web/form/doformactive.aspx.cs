/*
 * Switches one of the logged-in user's forms on or off from request values and replies OK.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;
using ZENTERENUnits;

public partial class Form_doformactive : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        int FID = 0;
        ZENTERENUser zenterenUser = new ZENTERENUser();
        int UID = zenterenUser.checkUserLogin(true);
        int thisActiveStatus = 0;

        FID = Convert.ToInt32(Request["FID"]);
        thisActiveStatus = Convert.ToInt32(Request["XMLData"]);
        // Any value but 1, such as 2, becomes 0.
        thisActiveStatus = thisActiveStatus == 1 ? 1 : 0;

        // Matching UID keeps other users' forms unchanged; with no match, OK is still sent.
        SqlHelper.ExecuteSql("UPDATE Form SET ActiveStatus= " + thisActiveStatus + " WHERE FID=" + FID + " AND UID=" + UID);

        tools.sendErrorXML("OK");
    }
}
