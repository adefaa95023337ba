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
        var i_ZENTERENUser = new ZENTERENUnits.ZENTERENUser();
        int UID = i_ZENTERENUser.checkUserLogin(true);
        int Identities;
        string SubmitText = "";
        int yourFID = Convert.ToInt32(Request.QueryString["FID"]);
        int OPostBacked = Convert.ToInt32(Request.Form["fid"]);
        if (!tools.checkFormAtUser(yourFID, UID))
            tools.writeMessage("没有权限");

        if (OPostBacked > 0)
        {
            //已回发   
            SubmitText = Request.Form["xml"];
            Identities = SqlHelper.ExecuteSql("UPDATE Form SET FormXML=@content WHERE FID=" + yourFID.ToString(), SubmitText);

            Response.Write("更新报:" + Identities.ToString());

        }
        myxml.Action = Request.Url.ToString();
        fid.Value = yourFID.ToString();
        var v_dataSource = SqlHelper.GetSingle("SELECT TOP 1 FormXML FROM Form WHERE FID=" + yourFID.ToString());
        xml.Value = Convert.ToString(v_dataSource);
    }
   
}
