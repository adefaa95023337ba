/*
 * Lets a logged-in administrator either set or clear the LogicDel flag on a list of form IDs, or
 * fetch one page of forms joined with their owners' user names as XML. Request values pass through
 * the three helpers, which reduce them to integers or quote-doubled text, before being joined into
 * SQL strings. The listing filter is built once and reused in both the count query and the page
 * query handed to DataPage.
 */
#region

using System;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using ZENTERENUnits;

#endregion

public partial class Form_getFormList_Manage : System.Web.UI.Page
{
    /// <summary>
    ///     权限检查
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        //*********************************权限检查
        var zenterenUser = new ZENTERENUser();
        // The login and administrator checks run before any request parameter is read, so both the
        // delete/restore branch and the listing depend on them.
        zenterenUser.checkUserLogin(true);
        tools.checkAdmin();
        //*********************************

        //初始化参数
        var intPageIndex = 1;
        var intPageSize = 10;

        var action = Request["a"];
        var fid = Request["fid"];

        if (!String.IsNullOrEmpty(action) && !String.IsNullOrEmpty(fid))
        {
            //逻辑删除/恢复
            if (fid.Substring(fid.Length - 1) == "'") fid = fid.Substring(0, fid.Length - 1);
            // Non-integer parts are dropped, so "3,'7',x" becomes "3,7"; if nothing survives, no
            // update runs but the response still ends.
            fid = ToSqlIdList(fid);
            // Any action other than "logicdel" sets LogicDel to 0, which restores the forms.
            if (fid != "")
                SqlHelper.ExecuteSql("UPDATE FORM  SET LogicDel=" + (action == "logicdel" ? "1" : "0") + " WHERE FID IN(" + fid + ")");
            // Ending here keeps the delete/restore call from also writing the XML listing.
            Response.End();
        }

        //分页页数
        try
        {
            // A missing or non-numeric "p" throws, and the empty catch leaves the default of 1;
            // zero or negative values also become 1.
            intPageIndex = Convert.ToInt32(Request["p"]);
            intPageIndex = intPageIndex <= 0 ? 1 : intPageIndex;
        }
        catch
        {
        }

        try
        {
            // Same handling as the page index, with 10 as the fallback.
            intPageSize = Convert.ToInt32(Request["ps"]);
            intPageSize = intPageSize <= 0 ? 10 : intPageSize;
        }
        catch
        {
        }

        /***************************** 构建相应查询 ******************************************************/
        //name,user,status,filter
        var FormName = Request["QueryFormName"];
        var FormUser = Request["QueryFormUser"];
        var FormStatus = Request["QueryFormStatus"];
        var LogicDelStatus = Request["QueryFormDelStatus"];
        var doUseFilter = Request["QueryFormUseFilter"];
        var filter = "";
        // Without "1", the count and listing cover every form, logically deleted ones included.
        if (doUseFilter=="1")
        {
            filter = " WHERE 0=0 ";
            filter += String.IsNullOrEmpty(FormName) ? "" : " AND FormName LIKE '%" + ToSqlText(FormName) + "%'";
            filter += String.IsNullOrEmpty(FormUser) ? "" : " AND UserName LIKE '%" + ToSqlText(FormUser) + "%'";
            // A non-numeric value becomes "= NULL", which matches no row rather than failing the
            // query; a value not sent adds no condition.
            filter += String.IsNullOrEmpty(FormStatus) ? "" : " AND EditStatus = " + ToSqlInt(FormStatus);
            filter += String.IsNullOrEmpty(LogicDelStatus) ? "" : " AND LogicDel=" + ToSqlInt(LogicDelStatus);
        }

        // The count uses the same join and filter as the page query, so the total matches the rows
        // listed.
        var DP = new DataPage(intPageSize, "SELECT COUNT(0) FROM Form F INNER JOIN UT ON F.UID=UT.UID " + filter);

        //XML类型的文件
        Response.ContentType = "text/xml";

        //写入XML内容
        tools.writeMessage(DP.getDataXML("SELECT TOP <$TopNum$> * FROM (SELECT TOP <$GetNum$> FID,FormName,EditStatus,F.CreateDate CreateDate,ActiveStatus,DataNum,LastUpdateDate,F.UID UID,IsShare,LogicDel,UserName FROM Form F INNER JOIN UT ON F.UID=UT.UID " + filter + " ORDER BY FID DESC) T ORDER BY FID", intPageIndex));
    }

    private static string ToSqlIdList(string value)
    {
        var result = new StringBuilder();
        foreach (var part in value.Split(','))
        {
            int id;
            // Each part loses spaces and single quotes before parsing, so " '12' " yields 12.
            if (!Int32.TryParse(part.Trim().Trim('\''), out id)) continue;
            if (result.Length > 0) result.Append(",");
            result.Append(id);
        }
        return result.ToString();
    }

    private static string ToSqlText(string value)
    {
        // Doubling single quotes keeps the text inside the quoted LIKE literal.
        return value == null ? null : value.Replace("'", "''");
    }

    private static string ToSqlInt(string value)
    {
        int number;
        return Int32.TryParse(value, out number) ? number.ToString() : "NULL";
    }
}
