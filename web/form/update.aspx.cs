/*
 * Adds a Finger varchar(40) column, defaulting to empty, to the z-prefixed table of each form with
 * EditStatus 2, once a logged-in admin is confirmed, then reports the count of tables altered.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using ZENTERENUnits;

public partial class Form_Update : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUser tempAuthUser = new ZENTERENUser();
        tempAuthUser.checkUserLogin(true);
        tools.checkAdmin();

        DataTable zt = SqlHelper.Query("SELECT FID FROM Form WHERE EditStatus=2").Tables[0];
        string tsql="";
        int OKNum = 0;
        for (int i = 0; i < zt.Rows.Count; i++)
        {
            // Doubling ] keeps the FID inside the bracketed name; FID 5 gives table [z5].
            tsql = "ALTER TABLE [z" + zt.Rows[i][0].ToString().Replace("]", "]]") + "] ADD Finger varchar(40) DEFAULT ''";
            // Any failing ALTER, such as on a table that already has Finger, is ignored and not
            // counted.
            try { SqlHelper.ExecuteSql(tsql); 
                OKNum++; }
            catch { }
        }
        tools.writeMessage("完成,更新了" + OKNum.ToString() + "个表。");
    }
}
