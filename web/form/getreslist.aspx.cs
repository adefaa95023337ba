/*
 * Serves a paged list of library resources or forms as XML for the signed-in user. Query-string
 * values pick the page, page size, item type and whether shared items are listed. The type then
 * selects a count query and a paged query template over Lib or Form. Both are handed to DataPage,
 * and its getDataXML result is passed to tools.writeXMLStr.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

using ZENTERENUnits;
public partial class Form_getreslist : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUser OUser = new ZENTERENUser();
        // The returned id filters the user's own resources and forms in the non-shared branches
        // below.
        int UID = OUser.checkUserLogin(true);

        int Page = 1, PageSize = 10;
        int Type = 0;
        bool IsShare = false;
        
        string mFieldName = "";
        // The extra ResData column is appended only to the Lib queries of types 0, 2 and 3; the
        // form queries never use it.
        if (Request.QueryString["c"] == "1")
            mFieldName = ",ResData";

        // Each parse keeps the default above only when Convert throws, as for non-numeric or
        // out-of-range text.
        try
        {
            Page = Convert.ToInt32(Request.QueryString["p"]);
        }
        catch
        { 
            //Page=1
        }
        try
        {
            PageSize = Convert.ToInt32(Request.QueryString["ps"]);
        }
        catch
        {
            //PageSize=10
        }

        try
        {
            Type = Convert.ToInt32(Request.QueryString["t"]);

        }
        catch
        {
            //Type=0
        }
        if (Request.QueryString["s"] == "1")
            IsShare = true;
        
        string mExt = "";
        
        string mSQL ="";
        string mPSQL ="";
        string mShareWhere = "";
        // Types 0, 2 and 3 share one branch because they differ only by the ResType value matched.
        switch (Type)
        {
            case 0://资源图象
            case 2://文档
            case 3://其他类型
                if (IsShare)
                {
                    mSQL = "SELECT COUNT(0) FROM Lib WHERE " + mShareWhere + " Share=1 AND ResType=" + Type.ToString();
                    // The inner query takes the newest <$GetNum$> rows by descending LID, and the
                    // outer one takes the <$TopNum$> of them with the lowest LID, in ascending
                    // order. For example, with 30 and 10, inner rows 100 down to 71 give 71 to 80.
                    mPSQL = "SELECT TOP <$TopNum$> * FROM (" +
                        "SELECT TOP <$GetNum$> LID,ResTitle" + mFieldName + " FROM Lib WHERE " + mShareWhere + " Share=1 AND ResType=" + Type.ToString() +
                    "  ORDER BY LID DESC" +
                    ") T ORDER BY LID";
                }
                else
                {
                    mSQL = "SELECT COUNT(0) FROM Lib WHERE " + mShareWhere + "UID=" + UID.ToString() + " AND ResType=" + Type.ToString();
                    mPSQL = "SELECT TOP <$TopNum$> * FROM (" +
                        "SELECT TOP <$GetNum$> LID,ResTitle" + mFieldName + " FROM Lib WHERE " + mShareWhere + " UID=" + UID.ToString() + " AND ResType=" + Type.ToString() +
                    "  ORDER BY LID DESC" +
                    ") T ORDER BY LID";
                }
                break;
            case 1://表单
                
                // The cookie filters go into mExt with single quotes doubled so each value stays
                // inside its SQL string literal; mExt is appended only in the non-shared branch.
                if (Request.Cookies["QueryFN"] != null && Request.Cookies["QueryFN"].Value != "")
                {
                    mExt = " AND FormName='" + Request.Cookies["QueryFN"].Value.Replace("'", "''") + "' ";
                }
                if (Request.Cookies["QueryUN"] != null && Request.Cookies["QueryUN"].Value != "")
                {
                    mExt += " AND UID IN(SELECT UID FROM UT WHERE UserName='" + Request.Cookies["QueryUN"].Value.Replace("'", "''") + "') ";
                }   
                if (IsShare)
                {
                    mSQL = "SELECT COUNT(0) FROM Form WHERE " + mShareWhere + " IsShare=1";
                    // Shared forms are joined to UT so each row carries the owner's UserName.
                    mPSQL = "SELECT TOP <$TopNum$> * FROM (" +
                    "SELECT TOP <$GetNum$> FID,FormName,UT.UID,UT.UserName FROM Form F INNER JOIN UT ON F.UID=UT.UID WHERE " + mShareWhere +
                    "  IsShare=1" +
                    "  ORDER BY FID DESC" +
                    ") T ORDER BY FID";
                }
                else
                {
                    mSQL = "SELECT COUNT(0) FROM Form WHERE " + mShareWhere + "UID=" + UID.ToString() + mExt;
                    mPSQL = "SELECT TOP <$TopNum$> * FROM (" +
                    "SELECT TOP <$GetNum$> FID,FormName,UID FROM Form WHERE " + mShareWhere + " UID=" + UID.ToString() +
                    mExt +
                    "  ORDER BY FID DESC" +
                    ") T ORDER BY FID";
                }
                break;
            case 20://所有表单
                tools.checkAdmin();
                // After tools.checkAdmin, both queries run without a WHERE clause. The left outer
                // join keeps forms whose UID has no UT row, with null user columns.
                mSQL = "SELECT COUNT(0) FROM Form " ;

                mPSQL = "SELECT TOP <$TopNum$> * FROM (" +
                "SELECT TOP <$GetNum$> FID,FormName,UT.UID,UT.UserName,IsShare FROM Form F LEFT OUTER JOIN UT ON F.UID=UT.UID " +
                "  ORDER BY FID DESC" +
                ") T ORDER BY FID";
                break;
        }
        // DataPage receives the page size with the count query, then the paged template with the
        // page number.
        DataPage DP = new DataPage(PageSize, mSQL);
        tools.writeXMLStr(DP.getDataXML(mPSQL, Page));



    }
}
