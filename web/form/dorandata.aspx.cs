/*
 * Adds or deletes a saved random sample of row IDs for a form table, based on a pipe-separated
 * post. Page_Load runs two permission checks against session limit data and counts the samples
 * already saved for the form. It then dispatches to saveRanData or delRanData, which build SQL
 * text and run it through SqlHelper.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using ZENTERENUnits;
public partial class Form_doRanData : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        //检验权限并定标UID
        ZENTERENUser worker = new ZENTERENUser();
        int UID = worker.checkUserLogin(false);
        string[] auth = new string[2];
        // This checks the Premit permission for RandomData; the boolean passed is whether session
        // GID5 equals "1".
        auth = worker.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "RandomData", "Premit", "", Session["GID5"].ToString() == "1", false);
        if (auth[0] != "true")
            tools.writeXMLStr("<R>Not Limit</R>");
        string rePostStr = Request.Form["XMLData"];
        // The fields are [0] the action, [1] the form ID, [2] a count or record ID, and [3] the
        // sample name for Add only.
        string[] Posts = rePostStr.Split('|');
        //记算是否四到最大个数限制
        auth = worker.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "RandomData", "Num", Convert.ToString(getRanDataNum(Convert.ToInt32(Posts[1])) + 1), Session["GID5"].ToString() == "1", false);
        if (auth[0] != "true")
            tools.writeXMLStr("<R>Exceed Num</R>");
        if (Posts[0] == "Del")
        {
            delRanData(UID, Convert.ToInt32(Posts[1]), Convert.ToInt32(Posts[2]));
        }
        if (Posts[0] == "Add")
        {
            saveRanData(UID, Convert.ToInt32(Posts[1]), Posts[3], Convert.ToInt32(Posts[2]), DateTime.Now);
        }

        tools.writeMessage("<R>OK</R>");
    }
    private int getRanDataNum(int FID)
    {

        string countCmd = "SELECT COUNT(1) FROM RanData WHERE FID=" + FID.ToString();
        return Convert.ToInt32(SqlHelper.GetSingle(countCmd));
    }

    private void saveRanData(int UID, int FID, string sRanName, int Num, DateTime dCreateDate)
    {
        // A name containing =, > or < makes the method return without inserting anything.
        if (sRanName.IndexOf("=") >= 0) return;
        if (sRanName.IndexOf(">") >= 0) return;
        if (sRanName.IndexOf("<") >= 0) return;
        StringBuilder sbIDValue = new StringBuilder();
        DataTable dtRandom = SqlHelper.Query("SELECT TOP " + Num.ToString() + " ID FROM Z" + FID.ToString() + " ORDER BY Rnd([ID])").Tables[0];
        // Num is reset to the number of rows actually returned, so asking for 10 from a table of 6
        // rows stores 6.
        Num = 0;
        for (int iLoop = 0; iLoop < dtRandom.Rows.Count; iLoop++)
        {
            Num++;
            sbIDValue.Append(dtRandom.Rows[iLoop]["ID"].ToString() + ",");
        }
        string IDValue = sbIDValue.ToString();
        // This drops the trailing comma, so "3,7,9," becomes "3,7,9".
        if (IDValue != "") IDValue = IDValue.Substring(0, IDValue.Length - 1);
        SqlHelper.ExecuteSql("INSERT INTO RanData(UID,FID,RanName,Num,CreateDate,IDValue) Values(" + UID.ToString() + "," + FID.ToString() + ",'" + sRanName.Replace("'", "''") + "'," + Num.ToString() + ",'" + dCreateDate.ToString() + "','" + IDValue + "')");
    }

    private void delRanData(int UID, int FID, int ID)
    {
        // The row is removed only when UID, FID and ID all match.
        SqlHelper.ExecuteSql("DELETE FROM RanData WHERE UID=" + UID.ToString() + " AND FID=" + FID.ToString() + " AND ID=" + ID.ToString());

    }

}
