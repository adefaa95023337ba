/*
 * Handles a posted save for a form's page function, either removing a filter entry or storing the
 * posted XML data, and replies with a small XML result. Changes happen only when the form belongs
 * to the current user and has EditStatus 2.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Xsl;
using System.Data.SqlClient;

public class Form_SavePageFunction : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        int FID = Convert.ToInt32(Request.Form["FID"]);
        string FunctionName = Request.Form["Function"];
        ZENTERENUnits.ZENTERENUser EU = new ZENTERENUnits.ZENTERENUser();
        int UID = EU.checkUserLogin(true);

        string Data = Request.Form["XMLData"];
        string UpdateType = Request.Form["Action"];//操作类型，Del
        string AttachInfo = Request.Form["AttachInfo"];//附加信息
        if (UpdateType == null) UpdateType = "";
        
        string Result = "";

        // Counts matching forms; zero means the form is missing, owned by another user or not at
        // EditStatus 2, so no change is made.
        int TC = Convert.ToInt32(ZENTERENUnits.SqlHelper.GetSingle("SELECT COUNT(0) FROM Form WHERE FID=" + FID.ToString() + " AND UID=" + UID.ToString() + " AND EditStatus=2"));
        if (TC <= 0) 
        {
            Result = "<R>Error:Not Data</R>";
        }
        else
        {

            // Only Del on FilterList takes this path; any other pair, including an empty action,
            // saves Data instead.
            if (UpdateType == "Del" && FunctionName == "FilterList")
            {
                ZENTERENUnits.AnswerData AD = new ZENTERENUnits.AnswerData(FID, UID);
                AD.updateFilter(Convert.ToInt32(AttachInfo), UID, FID);
            }
            else
            {
                ZENTERENUnits.ZENTERENFormXML FormXML = new ZENTERENUnits.ZENTERENFormXML();//修改存储于数据库的XML数据
                FormXML.updatePageFunction(UID, FID, FunctionName, Data);
            }
            Result = "<R>OK</R>";
        }

        ZENTERENUnits.tools.writeXMLStr(Result);
    }
}
