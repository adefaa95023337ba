/*
 * Returns one form's answer data as XML, guarded by the form's stored settings. Page_Load reads
 * the query string (fid, ID, l, r, i) and loads the form row through getFormInfo. It then checks
 * the form's edit status and logical-delete flag, plus two switch characters held in that row's
 * SwitchStatus setting. Once the checks pass, AnswerData builds the XML for the form owner's data.
 * When l=1, the XML also gets a list of the owner's forms. Every reply, including each rejection
 * message, goes out through tools.writeXMLStr.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using ZENTERENUnits;

public class Form_getSingleData_CStat : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing fid converts to 0, and a non-numeric fid throws and is caught, so FID stays 0
        // in both cases.
        int FID = 0;
        int A_ID = 0;
        int UID = 0;
        try
        {
            FID = Convert.ToInt32(Request["fid"]);
        }
        catch
        {
            tools.writeXMLStr("Error");
        }
        try
        {
            Convert.ToInt32(Request["DID"]);
        }
        catch
        { }
        try
        {
            A_ID = Convert.ToInt32(Request["ID"]);
        }
        catch
        { }
        //判断是否存在此表单
        string[] FormInfo = getFormInfo(FID);
        // A null result means no Form row matched FID.
        if (FormInfo == null)
        {
            tools.writeXMLStr("<R>Not Form</R>");
        }

        // Slot 0 holds the form's UID column, meaning the owner, who scopes both AnswerData and
        // the form-list queries.
        int UserID = Convert.ToInt32( FormInfo[0]);
        if (FormInfo[2] != "2") { tools.writeXMLStr("<R>Not Create</R>"); }
        if (FormInfo[5] != "0") { tools.writeXMLStr("<R>LogicDel</R>"); }
        // SwitchStatus is a '|'-separated string, and field 21 (the 22nd) holds per-form flags.
        // Its first character "0" means the data is not public. Its second character "0" blocks
        // access, and "3" limits access to the single answer whose GUID matches UID.
        string[] FormConfig = FormInfo[3].Split('|');
        char[] SwitchStatus = FormConfig[21].ToCharArray();
        switch (SwitchStatus[0].ToString())
        {
            case "0":
                tools.writeXMLStr("<R>Not OpenData</R>");
                break;//不公开数据
        }
        switch (SwitchStatus[1].ToString())
        {
            case "0":
                tools.writeXMLStr("<R>Not Card</R>");
                break;
            case "3":
                //只能访问唯一编号的答卷，只能获取单条数据
                if (UID > 0)
                {
                    object result;
                    if (A_ID == 0)
                    {
                        // Each form's answers sit in a table named "Z" plus FID, so FID 15 reads
                        // table Z15.
                        result = SqlHelper.GetSingle("SELECT TOP 1 ID FROM Z" + FID.ToString() + " WHERE GUID=" + UID.ToString());
                    }
                    else
                    {
                        result = SqlHelper.GetSingle(
                            "SELECT TOP 1 ID FROM Z" + FID.ToString() + " WHERE GUID=" +
                            UID.ToString() + " AND ID=" + A_ID.ToString());
                    }
                    if (result != null)
                    {
                        Convert.ToInt32(result);
                    }
                    else
                    {
                        tools.writeXMLStr("<R>Not OnlyAnswer</R>");
                    }
                }
                else
                {
                    tools.writeXMLStr("<R>Not OnlyAnswer</R>");
                }
                break;
        }
        Boolean IfLogic = false;
        Boolean IfPage = true;//是否翻页
        int Ipage = 1;//数据翻页时第几页
        try
        {
            // Request returns null for a missing key, so the comparison just yields false.
            IfLogic = Request["l"] == "1" ? true : false;
        }
        catch
        {
        }
        try
        {
            IfPage = Request["r"] == "1" ? true : false;
        }
        catch
        {
        }
        try
        {
            // The page number is clamped to at least 1. For example, "i=-3" becomes 1, "abc"
            // throws and falls back to 1, and a missing i converts to 0 and then becomes 1.
            Ipage = Convert.ToInt32(Request["i"]);
            Ipage = Ipage <= 0 ? 1 : Ipage;
        }
        catch
        {
            Ipage = 1;
        }
        AnswerData AD = new AnswerData(FID, UserID);
        string XML = "";
        if (AD.isHasData_)
        {
            if (AD.isHasForm_)
            {
                XML = AD.getSingleData("", Ipage, A_ID, "", IfPage);
                if (IfLogic)
                {
                    // DataPage gets 10 and a count of the owner's forms with EditStatus=2. Its
                    // query carries the <$TopNum$> and <$GetNum$> markers. The inner query takes
                    // the newest rows by FID DESC, the outer one puts them back in ascending
                    // order, and page 1 is requested.
                    DataPage dp = new DataPage(10, "SELECT COUNT(0) FROM Form WHERE UID=" + UserID.ToString() + " AND EditStatus=2");
                    string FormsList = dp.getDataXML("SELECT TOP <$TopNum$> * FROM (SELECT TOP <$GetNum$> FID,FormName,EditStatus,CreateDate,ActiveStatus FROM Form " +
                        " WHERE UID=" + UserID.ToString() + " AND " +
                        " EditStatus=2 " +
                        " ORDER BY FID DESC) T ORDER BY FID", 1);
                     XmlDocument xmlDoc = new XmlDocument();
                     XmlDocument xmlDoc2 = new XmlDocument();
                     xmlDoc.LoadXml(XML);
                     xmlDoc2.LoadXml(FormsList);
                     // The answer XML must have a Root element and the list XML a DataInfo
                     // element. DataInfo's children are copied into a new FormList element under
                     // Root.
                     XmlNode root = xmlDoc.SelectSingleNode("Root");
                     XmlElement xe1=xmlDoc.CreateElement("FormList");
                     root.AppendChild(xe1);
                     xmlDoc.SelectSingleNode("Root/FormList").InnerXml = xmlDoc2.SelectSingleNode("DataInfo").InnerXml;
                     XML=xmlDoc.OuterXml;
                }
            }
            else
            {
                XML = "<R>Not Form</R>";
            }
        }
        else
        {
            XML = "<R>Not Data</R>";
        }
        // In mode "3", the built XML is checked again: the GUID of the first Root/DataList/D
        // record must equal UID.
        if(SwitchStatus[1].ToString()=="3")
        {
            System.Xml.XmlDocument RecDoc = new System.Xml.XmlDocument();
            RecDoc.LoadXml(XML);
            if (RecDoc.SelectSingleNode("Root/DataList/D/GUID").InnerText != UID.ToString())
            {
                tools.writeXMLStr("<R>Not OnlyAnswer</R>");
            }
        }
        tools.writeXMLStr(XML);
    }




    /// <summary>
    /// Returns seven strings in the order UID, FormName, EditStatus, SwitchStatus, ActiveStatus,
    /// LogicDel and DataNum, or null unless exactly one row comes back.
    /// </summary>
    protected string[] getFormInfo(int FID)
    {
        string[] FormInfo = new string[7];
        DataTable FormInfoDT = SqlHelper.Query("SELECT TOP 1 " +
            "UID,FormName,EditStatus,SwitchStatus,ActiveStatus,LogicDel,DataNum " +
            "FROM Form WHERE FID=" + FID.ToString()).Tables[0];
        if (FormInfoDT.Rows.Count == 1)
        {
            FormInfo[0] = FormInfoDT.Rows[0]["UID"].ToString();
            FormInfo[1] = FormInfoDT.Rows[0]["FormName"].ToString();

            FormInfo[2] = FormInfoDT.Rows[0]["EditStatus"].ToString();
            FormInfo[3] = FormInfoDT.Rows[0]["SwitchStatus"].ToString();
            FormInfo[4] = FormInfoDT.Rows[0]["ActiveStatus"].ToString();
            FormInfo[5] = FormInfoDT.Rows[0]["LogicDel"].ToString();
            FormInfo[6] = FormInfoDT.Rows[0]["DataNum"].ToString();
        }
        return FormInfoDT.Rows.Count == 1 ? FormInfo : null;
    }

}
