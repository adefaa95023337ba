/*
 * Lists the signed-in user's forms as paged XML. Query-string paging and filter values feed a
 * count query and a page query, both limited to the user's ID and optionally to EditStatus 2.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using System.Data.SqlClient;

public partial class Form_getformlist : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUnits.ZENTERENUser OU = new ZENTERENUnits.ZENTERENUser();
        int UserID = OU.checkUserLogin(true);

        int PageIndex = 1;
        int PageSize = 10;
        int type = 0;

        // A missing p converts to 0 and becomes 1; a non-numeric p throws, so PageIndex keeps its
        // default of 1.
        try { PageIndex = Convert.ToInt32(Request["p"]); PageIndex = (PageIndex <= 0 ? 1 : PageIndex); }
        catch { }
        try { PageSize = Convert.ToInt32(Request["ps"]); PageSize = (PageSize <= 0 ? 10 : PageSize); }
        catch { }
        // Only t=1 adds the EditStatus=2 filter; any other or invalid value lists all of the
        // user's forms.
        try { type = Convert.ToInt32(Request["t"]); }
        catch { }

        ZENTERENUnits.DataPage dpage = new ZENTERENUnits.DataPage(PageSize, "SELECT COUNT(0) FROM Form WHERE UID=" + UserID.ToString() + (type == 1 ? " AND EditStatus=2" : ""));
        // The inner query takes the highest FIDs first, and the outer TOP keeps the lowest of
        // those in ascending order.
        ZENTERENUnits.tools.writeXMLStr(dpage.getDataXML("SELECT TOP <$TopNum$> * FROM (SELECT TOP <$GetNum$> FID,FormName,EditStatus,CreateDate,ActiveStatus,DataNum,LastUpdateDate,UID,LogicDel FROM Form WHERE UID=" + UserID.ToString() + (type == 1 ? " AND  EditStatus=2" : "") + " ORDER BY FID DESC) T ORDER BY FID", PageIndex));
    }
}
