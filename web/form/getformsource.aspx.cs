/*
 * Looks up a form owned by the logged-in user, writes its EditStatus into the form XML and sends
 * that XML back, or sends "not data" if nothing is found.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web.Mail;
using System.Web.Caching;
using ZENTERENUnits;

public partial class Form_getFormSource : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // A fid of 0 skips the lookup and leads to "not data".
        int fid = Convert.ToInt32(Request.QueryString["fid"]);
        ZENTERENUser us = new ZENTERENUser();
        int uid = us.checkUserLogin(true);
        string formXML = "";
        if (fid != 0)
        {
            // The UID filter returns a form only to its owner.
            ArrayList alData = SqlHelper.QueryData("SELECT TOP 1 EditStatus,FormXML FROM Form WHERE UID=" + uid.ToString() + " AND FID=" + fid.ToString());
            if (alData.Count > 0)
            {
                ZENTERENFormXML xmlC = new ZENTERENFormXML();
                // Element 1 is read as the FormXML column and element 0 as EditStatus, matching
                // the SELECT order.
                formXML = xmlC.updateFormXMLField(alData[1].ToString(), "EditStatus", alData[0].ToString());
            }
        }
        if (formXML == "")
        {
            tools.writeMessage("not data");
            return;
        }
        tools.writeXMLStr(formXML);
    }
}
