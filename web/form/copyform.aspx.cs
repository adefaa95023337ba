/*
 * Sends back the stored XML of one form, chosen by the fid request value, when that form is shared
 * or belongs to the logged-in user; the XML is parsed and reserialized before output.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Data.SqlClient;
using System.Xml;
using ZENTERENUnits;

public partial class Form_copyform : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUser ou = new ZENTERENUser();
        int uid = ou.checkUserLogin(true);
        int fid=0;
        try
        {
            // A missing fid converts to 0; a non-numeric one ends the response.
            fid = Convert.ToInt32(Request["fid"]);
        }
        catch(Exception )
        {
            Response.End();
        }
        string sql="SELECT TOP 1 FormXML FROM Form WHERE FID=" + fid.ToString() + "  AND (IsShare=1 OR UID=" + uid.ToString() + ")";
                              
        string formxml=Convert.ToString(SqlHelper.GetSingle(sql));
        XmlDocument xd=new XmlDocument();
        // With no resolver, external references in the stored XML are not fetched while loading.
        xd.XmlResolver = null;
        xd.LoadXml(formxml);
        tools.writeXMLStr(xd.OuterXml);
    }
}
