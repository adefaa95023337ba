/*
 * Builds an intersect analysis and writes it out as an XML string. The page checks a soft limit
 * and the logged-in user's permission, then reads FID, Row and Column from the request and passes
 * them to IntersectAna. IntersectAna's data and form flags decide whether its analysis result or a
 * short error element is written.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.SessionState;
using ZENTERENUnits;

public partial class Form_getintersect : System.Web.UI.Page,IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!ZENTERENApp.checkSoftLimit("Intersect"))
        {
            ZENTERENUnits.tools.writeXMLStr("Not Soft");
        }
        ZENTERENUser user = new ZENTERENUser();
        int userId = user.checkUserLogin(true);
        string[] checkLimit = new string[2];
        checkLimit = user.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "Intersect", "Premit", "", Session["GID5"].ToString() == "1", false);
        if (checkLimit[0] != "true")
        {
            ZENTERENUnits.tools.writeXMLStr("<R>Not Limit</R>");
        }
        // Each value stays 0 if its parameter is missing (Convert.ToInt32 of null gives 0) or not
        // a number (the caught exception is ignored). For example, Row=abc leads to the redirect
        // below.
        int fid = 0;
        int row = 0;
        int column = 0;
        try
        {
            fid = Convert.ToInt32(Request["FID"]);
        }
        catch
        { }
        try
        {
            row = Convert.ToInt32(Request["Row"]);
        }
        catch
        { }
        try
        {
            column = Convert.ToInt32(Request["Column"]);
        }
        catch
        { }

        if (fid == 0 || row == 0 || column == 0)
        {
            Response.Redirect("Error.aspx?Code=100");
        }
        IntersectAna intersectAna = new IntersectAna(fid,userId,row,column);
        string xmlStr = "";
        // Data is checked before form, so a request with neither gets Not Data.
        if(intersectAna.isHasData_){
            if(intersectAna.isHasForm_){
                xmlStr = intersectAna.getIntersectAna(row, column);
            }else{
                xmlStr = "<R>Not Form</R>";
            }
        }else{
            xmlStr = "<R>Not Data</R>";
        }
        ZENTERENUnits.tools.writeXMLStr(xmlStr);
    }
}
