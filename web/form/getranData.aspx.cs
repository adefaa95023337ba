/*
 * Builds an XML string listing the RanData rows that belong to the logged-in user and a requested
 * form, plus that form's name when its EditStatus is 2. Page_Load gets the user id from
 * checkUserLogin and the form id from the request, then hands both to getRanData, whose result
 * goes to writeXMLStr.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZENTERENUnits;
using System.Text;
using System.Security;

public partial class Form_getRanData : System.Web.UI.Page {
    protected new DefaultProfile Profile {
        get {
            return (DefaultProfile)Context.Profile;
        }
    }

    protected new HttpApplication ApplicationInstance {
        get {
            return Context.ApplicationInstance;
        }
    }

    protected void Page_Load(object sender, EventArgs e) {
        ZENTERENUser user = new ZENTERENUser();
        int UID = user.checkUserLogin(false);
        // A missing fid gives 0, which Convert.ToInt32 returns for null, while a non-numeric value
        // throws FormatException.
        int FID = Convert.ToInt32(Request["fid"]);
        ZENTERENUnits.tools.writeXMLStr(getRanData(UID, FID));
    }

    private string getRanData(int UID, int FID) {
        StringBuilder str = new StringBuilder();
        DataTable tb = SqlHelper.Query("SELECT ID,RanName,CreateDate,Num,IDValue FROM RanData WHERE UID=" + UID.ToString() + " AND FID=" + FID.ToString()).Tables[0];
        str.Append("<Root><Data>");
        for (int i = 0; i < tb.Rows.Count; i++) {
            // SecurityElement.Escape turns characters such as ' and < into entities, so values
            // cannot break out of the single-quoted attributes or the element text.
            str.Append("<I ID='" + SecurityElement.Escape(tb.Rows[i]["ID"].ToString()) + "'  CreateDate='" + SecurityElement.Escape(tb.Rows[i]["CreateDate"].ToString()) + "'  Num='" + SecurityElement.Escape(tb.Rows[i]["Num"].ToString()) + "'  IDValue='" + SecurityElement.Escape(tb.Rows[i]["IDValue"].ToString()) + "' >" + SecurityElement.Escape(tb.Rows[i]["RanName"].ToString()) + "</I>");
        }
        str.Append("</Data>");
        tb = SqlHelper.Query("SELECT TOP 1 FormName,FID" + "  FROM Form WHERE UID=" + UID.ToString() + " AND FID=" + FID.ToString() + " AND EditStatus=2").Tables[0];
        // With TOP 1 the query yields zero or one row, so a missing form or another EditStatus
        // just leaves out the F element.
        if (tb.Rows.Count == 1) {
            str.Append("<F FN='" + SecurityElement.Escape(tb.Rows[0]["FormName"].ToString()) + "' />");
        }
        str.Append("</Root>");

        return str.ToString();
    }
}
