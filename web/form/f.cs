/*
 * Loads a form's front-end page: it takes the form ID from the FID control, reads that form's
 * status row from the Form table, and reads a per-owner file named after the ID. Both go to
 * checkFormPara_Front with the caller's IP, and selected switch flags are then exposed to client
 * script.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZENTERENUnits;

public partial class Form_f : System.Web.UI.Page
{
    /// <summary>
    /// Filled in Page_Load with one JavaScript statement that sets F.aSwitchValue.
    /// </summary>
    public string sClientJs = "";
    public DateTime dStartTime = DateTime.Now;

    protected void Page_Load(object sender, EventArgs e)
    {
        #region ============提交传来的参数========================
        // Convert.ToInt32 throws on non-numeric text, so only zero or negative IDs reach the
        // redirect.
        int FormID = Convert.ToInt32(FID.Text);
        if (FormID <= 0)
        {
            Response.Redirect("../../error.aspx?code=100");
            Response.End();
        }
        string sqlcommand = "SELECT TOP 1 EditStatus,ActiveStatus,SwitchStatus,UID,DataNum FROM Form WHERE FID=" + FormID.ToString() + " AND LogicDel=0";
        ArrayList pl = SqlHelper.QueryData(sqlcommand);
        if (pl.Count <= 0)
        {
            Response.Redirect("../../error.aspx?code=136");
            Response.End();
        }
        FileOption fileoption = new FileOption();
        // pl[3] is the UID column, so the file sits in the form owner's folder; for example,
        // FormID 42 appends "\f42.cs".
        string filePath = fileoption.getUserServerPath("a.htm", 3, Convert.ToInt32(pl[3])) + "\\f" + FormID + ".cs";
        string oqsreg = fileoption.readFile(filePath);

        string nowIp = Request.UserHostAddress;

        ZENTERENFormOption formoption = new ZENTERENFormOption();
        formoption.checkFormPara_Front(pl, oqsreg, "../../", FormID, true, nowIp);

        string[] swvalue;
        // pl[2] is the pipe-separated SwitchStatus column, which needs at least 31 fields because
        // index 30 is read below.
        string swstatus = pl[2].ToString();
        swvalue = swstatus.Split('|');

        // The first six chosen fields are inserted unquoted as script values, and field 30 is
        // wrapped in single quotes as a string.
        sClientJs = "F.aSwitchValue=[" + swvalue[3] + "," + swvalue[6] + "," + swvalue[22] + "," + swvalue[23] + "," + swvalue[24] + "," + swvalue[29] + ",'" + swvalue[30] + "'];"; ;
        #endregion
    } 
}
