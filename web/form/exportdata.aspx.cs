/*
 * Checks the user's login, reads the form id and file number from the request, builds the export
 * text for that form's answers and sends it through ExportExcel as an .xls file, redirecting to
 * error.aspx when the id or form is missing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZENTERENUnits;

public partial class Form_exportdata : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        int fid = 0;
        ZENTERENUser user = new ZENTERENUser();
        int uid = user.checkUserLogin(true);
        // The export limit is read from the session's LimitContent5 value under DataList/ExportNum
        // and passed as exportData's last argument.
        int ExportNum = Convert.ToInt32(user.getLimitValue(Session["LimitContent5"].ToString(), "DataList", "ExportNum"));
        int FileIndex = 1;
        bool OptionCodeReturn = false;
        bool UseDataListSetup = false;

        try
        {
            // A missing fid converts to 0 and a non-numeric one is swallowed, so both end in the
            // code 100 redirect.
            fid = Convert.ToInt32(Request["fid"]);
        }
        catch
        { }

        if (fid == 0)
        { Response.Redirect("error.aspx?code=100"); return; }


        try
        {
            // Files count from 1; a missing FileNum converts to 0 and becomes 1, and a
            // non-numeric one keeps the default 1.
            FileIndex = Convert.ToInt32(Request["FileNum"]);
            FileIndex = (FileIndex <= 0) ? 1 : FileIndex;
        }
        catch
        { }

        // Only the exact value "1" turns either option on.
        OptionCodeReturn = Request["UseOptionCode_Form"] == "1" ? true : false;
        UseDataListSetup = Request["UseDataListSetup_Form"] == "1" ? true : false;

        AnswerData AnswerEntry = new AnswerData(fid,uid);
        if (!AnswerEntry.isHasForm_)
        { Response.Redirect("error.aspx?code=101"); return; }

        string exportStr=AnswerEntry.exportData(500, FileIndex, true,true,"",OptionCodeReturn,UseDataListSetup,"",ExportNum);
        // With fid 12 and FileNum 3 the file is named ZENTERENData_F12_3 with the .xls extension.
        AnswerEntry.ExportExcel("ZENTERENData_F" + fid.ToString() + "_" + FileIndex.ToString(), exportStr, ".xls", this);
    }

}
