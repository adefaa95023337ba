using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using ZENTERENUnits;

public partial class Form_sf : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        #region ============提交的作答========================
        // A missing FID converts to 0 and goes to the error page; a non-numeric FID throws before
        // this check.
        int FormID = Convert.ToInt32(Request.Form["FID"]);
        if (FormID <= 0)
        {
            // Response.Redirect ends the request, so the code below only runs for a positive FID
            // that has a form row.
            Response.Redirect("error.aspx?code=100");
            Response.End();
        }
        string sqlcommand = "SELECT TOP 1 EditStatus,ActiveStatus,SwitchStatus,UID,DataNum FROM Form WHERE FID=@FID AND LogicDel=0";
        ArrayList pl = SqlHelper.QueryData(sqlcommand, new OleDbParameter[] { new OleDbParameter("@FID", FormID) });
        if (pl.Count <= 0)
        {
            Response.Redirect("error.aspx?code=136");
            Response.End();
        }
        FileOption fileoption = new FileOption();
        // pl[3] is used as the owner UID and pl[2] is split as the switch list, matching their
        // places in the SELECT above; keep that column order.
        string filePath = fileoption.getUserServerPath("a.htm", 1, Convert.ToInt32(pl[3])) + "\\f" + FormID + ".cs";
        string oqsreg = fileoption.readFile(filePath);

        // Redirects by itself when the answer is refused; -1 means the survey is not scored.
        int iPoint = new ZENTERENFormOption().checkFormPara_Back(pl, oqsreg, "", FormID, false, true, 0);

        // The fixed fields, then each item column F{x} of Z{FID} from the posted field I{x}.
        string sFields = "IP,GUID,SUBMITTIME,Point,AnswerTime", sValues = "@IP,@GUID,@SUBMITTIME,@Point,@AnswerTime";
        ArrayList prams = new ArrayList();
        prams.Add(new OleDbParameter("@IP", Request.UserHostAddress));
        prams.Add(new OleDbParameter("@GUID", 0));
        prams.Add(new OleDbParameter("@SUBMITTIME", DateTime.Now.ToString()));
        prams.Add(new OleDbParameter("@Point", iPoint == -1 ? 0 : iPoint));
        // Seconds since the posted start time AT. For example, an AT 30 seconds before submit
        // stores 30.
        prams.Add(new OleDbParameter("@AnswerTime", (int)(DateTime.Now - Convert.ToDateTime(Request.Form["AT"])).TotalSeconds));
        foreach (DataColumn dc in SqlHelper.Query("SELECT TOP 1 * FROM Z" + FormID).Tables[0].Columns)
        {
            // Matches F followed by a digit, so column F12 reads posted field I12 and a column
            // F12_Input reads I12_Input.
            if (Regex.IsMatch(dc.ColumnName, @"^F\d"))
            {
                string sAnswer = Request.Form["I" + dc.ColumnName.Substring(1)];
                sFields += "," + dc.ColumnName;
                sValues += ",@" + dc.ColumnName;
                // Empty or missing answers are stored as NULL, not as an empty string.
                prams.Add(new OleDbParameter("@" + dc.ColumnName, string.IsNullOrEmpty(sAnswer) ? (object)DBNull.Value : sAnswer));
            }
        }
        SqlHelper.ExecuteSql("INSERT INTO Z" + FormID + "(" + sFields + ") VALUES(" + sValues + ")", (OleDbParameter[])prams.ToArray(typeof(OleDbParameter)));
        // The counters are raised only after the insert has run.
        SqlHelper.ExecuteSql("UPDATE Form SET DataNum=DataNum+1,DataVersion=DataVersion+1 WHERE FID=@FID", new OleDbParameter[] { new OleDbParameter("@FID", FormID) });
        // Switch 8 (Prop_AnswerEmailNotice) mails the owner the new answer count.
        if (pl[2].ToString().Split('|')[8] == "1")
            new Form_showdata().sendNewAnswerContentEmail(FormID, Convert.ToInt32(pl[3]), 0, "", "");
        #endregion
        tools.writeMessage("提交成功");
    }
}
