/*
 * Serves one-time password requests for a form: it checks the login and that the posted FID names
 * a form owned by that user, then either sends the form's password list as an Excel file or passes
 * the action to doOncePSW and writes its reply as text. Create is first checked against a limit.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ZENTERENUnits;

public partial class Form_CreateOncePSW : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUser user = new ZENTERENUser();
        int formId = 0;
        int userId = user.checkUserLogin(true);
        string action = Request.Form["Action"];

        try
        {
            formId = Convert.ToInt32(Request.Form["FID"]);
        }
        catch
        {
            // Response.End stops the request here, so a missing or non-numeric FID never reaches
            // the queries with formId left at zero.
            Response.Write("Error");
            Response.End();
        }

        // The form must belong to the logged-in user.
        object o = SqlHelper.GetSingle("SELECT TOP 1 FID FROM Form WHERE FID="+formId.ToString()+" AND UID="+userId.ToString());
        if (o == null)
        {
             Response.Write("NotData");
             Response.End();
        }
        string msg = "";

        ZENTERENFormOption opt = new ZENTERENFormOption();
        if (action != "Export")
        {
            if (action == "Create")
            {
                int pswCount = Convert.ToInt32(SqlHelper.GetSingle("SELECT COUNT(1) FROM OncePSW WHERE UID="+userId.ToString()+" AND FID="+formId.ToString()));
                // The current count is checked against the session's limit content, with GID5
                // equal to "1" passed as a flag; on failure result[1] follows "Exceed" in the
                // reply.
                string[] result = user.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "OncePSW", "Num", pswCount.ToString(), Session["GID5"].ToString() == "1", false);
                if ("true" != result[0])
                {
                    Response.Write("Exceed"+result[1]);
                    Response.End();
                }
            }
            // Every action except Export reaches here, with the fixed arguments 1000 and 100.
            msg = opt.doOncePSW(action, 1000, 100, formId, userId);
        }
        else
        {
            new FileOption().ExportExcel("ZENTEREN_PSW_" + formId.ToString(), opt.getOncePSWList(userId, formId, 0), ".xls", (Page)HttpContext.Current.Handler);
            msg = "ExportComplete";
            // Ending here means the response carries only the exported file.
            Response.End();
        }

        Response.Write(msg);
        Response.End();
    }
}
