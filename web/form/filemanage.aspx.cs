/*
 * On each load, runs the user login check, then writes the "f" query-string value into element f.
 */
using System;

public class Form_FileManage : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlGenericControl f;

    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUnits.ZENTERENUser user = new ZENTERENUnits.ZENTERENUser();
        user.checkUserLogin(true);
        string fileName = Request.QueryString["f"];
        if (!string.IsNullOrEmpty(fileName))
        {
            // Encoding shows markup characters in the value as literal text.
            f.InnerHtml = Server.HtmlEncode(fileName);
        }
    }
}
