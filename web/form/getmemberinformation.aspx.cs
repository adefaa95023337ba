/*
 * Answers a request for one GUTable row by its MID, after the login and admin checks, with XML: a
 * root R element holding one child per column, named by the lowercased column name, with the
 * escaped value as text; an unmatched MID yields an empty R.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.Data.SqlClient;
using ZENTERENUnits;

public partial class Form_getMemberInfo : System.Web.UI.Page
{
    //成员信息取回,返回XML文件
    #region System Forms Events
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUser user = new ZENTERENUser();
        user.checkUserLogin(true);          //判断 判断用户是否登陆
        tools.checkAdmin();                     //只有管理员才可以操作

        // A missing MID becomes 0 and a non-numeric one throws FormatException, so only a whole
        // number reaches the query text.
        int MID = Convert.ToInt32(Request["MID"]);
        DataTable dt = SqlHelper.Query("SELECT TOP 1 * FROM GUTable WHERE MID=" + MID.ToString()).Tables[0];
        StringBuilder str = new StringBuilder();
        str.Append("<R>");
        if (dt.Rows.Count == 1)
        {
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // Escape replaces markup characters such as < and & in each value, and a DBNull
                // value becomes empty text.
                str.Append("<" + dt.Columns[i].ColumnName.ToLower() + ">" + System.Security.SecurityElement.Escape(dt.Rows[0][i].ToString()) + "</" + dt.Columns[i].ColumnName.ToLower() + ">");
            }
        }
        str.Append("</R>");
        tools.writeXMLStr(str.ToString());
    }
    #endregion
}
