/*
 * Returns a form definition's stored XML by requiring a login, reading the FID query value,
 * fetching that form's FormXML column and writing it out.
 */
using System;  //必须导入System.Collections和System.Data
using ZENTERENUnits; //使用定义的常量

public partial class Form_getItemList : System.Web.UI.Page {
    protected void Page_Load(object sender, EventArgs e) {
        ZENTERENUser myUser = new ZENTERENUser();
        myUser.checkUserLogin(true);
        int FID = 0;
        try {
            // A missing FID becomes 0, while a non-numeric or overflowing one throws, so the
            // response ends.
            FID = Convert.ToInt32(Request.QueryString["FID"]);
        }
        catch { Response.End(); }

        tools.writeXMLStr(this.getItemListXML(FID));
    }

    public string getItemListXML(int FID) {
        //从表单定义中获取表单XML
        string formXML = Convert.ToString(
            SqlHelper.GetSingle("SELECT TOP 1 FormXML FROM Form WHERE FID=" + FID.ToString()));

        return formXML;
    }
}
