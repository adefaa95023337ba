/*
 * Shows a form's stored XML in an editable field and, on postback, saves the submitted XML to that
 * form before reading it back, so the page shows what was just stored.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using ZENTERENUnits;

public partial class Form_maintainXML : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        var user = new ZENTERENUnits.ZENTERENUser();
        int UID = user.checkUserLogin(true);
        int iUpdatedRows;
        string SubmitText = "";
        int formID = Convert.ToInt32(Request.QueryString["FID"]);
        // The hidden fid field is filled below, so this is non-zero only on a postback; a missing
        // value converts to 0.
        int postedFID = Convert.ToInt32(Request.Form["fid"]);
        if (!tools.checkFormAtUser(formID, UID))
            tools.writeMessage("没有权限");

        if (postedFID > 0)
        {
            //已回发   
            SubmitText = Request.Form["xml"];
            iUpdatedRows = SqlHelper.ExecuteSql("UPDATE Form SET FormXML=@content WHERE FID=" + formID.ToString(), SubmitText);

            Response.Write("更新报:" + iUpdatedRows.ToString());

        }
        myxml.Action = Request.Url.ToString();
        fid.Value = formID.ToString();
        // Running after the update, this reads the freshly saved XML; a missing row becomes an
        // empty string.
        var formXML = SqlHelper.GetSingle("SELECT TOP 1 FormXML FROM Form WHERE FID=" + formID.ToString());
        xml.Value = Convert.ToString(formXML);
    }
   
}
