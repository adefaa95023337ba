/*
 * Checks the user's login, reads the form node ID from the FID request value and rejects
 * non-positive IDs, then writes the result of unGenerateForm for that node and user as the whole
 * response.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ZENTERENUnits;

public partial class Form_UnGenerateForm : System.Web.UI.Page
{
    /// <summary>
    /// page_load
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUser oUser = new ZENTERENUser();
        int userId = oUser.checkUserLogin(true);

        // A missing FID converts to 0 and is rejected below, while a non-numeric value makes
        // Convert.ToInt32 throw.
        int nodeID = System.Convert.ToInt32(Request["FID"]);
        if (nodeID <= 0) {
            Response.Write("post data error");
            Response.End();
            return;
        }

        ZENTERENFormOption oFormOption = new ZENTERENFormOption();
        Response.Write(oFormOption.unGenerateForm(nodeID, userId));
        Response.End();
    }

}
