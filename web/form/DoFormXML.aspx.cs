/*
 * Serves a stored form as XML: Page_Load reads FID from the query string, gets the logged-in
 * user's id, fetches that user's FormXML and writes its root F element as text/xml.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

public partial class Form_DoFormXML : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Convert.ToInt32 returns 0 for a missing FID, which skips the lookup; a non-numeric value
        // throws.
        int FID = Convert.ToInt32(Request.QueryString["FID"]);
        ZENTERENUnits.ZENTERENUser user = new ZENTERENUnits.ZENTERENUser();
        int UID = user.checkUserLogin(true);

        string strFormXML="";
        if (FID != 0)
        {
            strFormXML = getFormSource(UID, FID);
        }
        // No form of this user with this id: the reply says so instead of loading an empty XML.
        if (strFormXML == "")
        {
            ZENTERENUnits.tools.writeMessage("not data");
        }

        XMLToText(strFormXML);
    }

    protected string getFormSource(int UID, int FID)
    {
        // TOP 1 yields at most one row owned by this user; a null result becomes an empty string.
        object formXML = ZENTERENUnits.SqlHelper.GetSingle("SELECT TOP 1 FormXML FROM Form WHERE UID=" + UID.ToString() + " AND FID=" + FID.ToString());
        if (formXML != null)
        {
            return formXML.ToString();
        } else
        {
            return "";
        }
    }

    protected string XMLToText(string sXML)
    {
        XmlDocument xmldoc = new XmlDocument();
        // A null resolver keeps LoadXml from fetching external DTDs or entities.
        xmldoc.XmlResolver = null;
        xmldoc.LoadXml(sXML);
        // Only a root element named F is selected.
        XmlNode xn = xmldoc.SelectSingleNode("F");

        Response.ContentType = "text/xml";
        Response.Write(xn.OuterXml);
        Response.End();
        return "";
    }
}
