/*
 * Handles posted requests that delete, share or save reusable library resources for forms.
 * Page_Load reads FID, Action, Type, XMLData and ItemCSSName from the form post and stops with
 * "Not Data" when Action or XMLData is missing. It then dispatches on Action, either to a DELETE
 * or UPDATE whose ID list is filtered by getIDList, or to a save helper that parses XML and hands
 * each resource to ZENTERENFormXML.saveResToLib. Branches that touch shared rows, Form sharing or
 * manage-level saves first require Session["GID5"] to be "1". Personal saves instead pass two
 * checkLimit calls, the second fed the user's current count of private library rows. The request
 * ends by writing one result string and ending the response.
 */
using System;
using System.Web.UI;
using System.Web;
using System.Xml;
using ZENTERENUnits;

public partial class Form_doResLib : System.Web.UI.Page
{
    /// <summary>
    /// Writes result before ending the response, and result stays empty for an Action the switch
    /// does not list; UID from checkUserLogin scopes every personal delete and count.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUnits.ZENTERENUser userBll = new ZENTERENUnits.ZENTERENUser();

        int FID = 0;
        int UID = userBll.checkUserLogin(false);

        try
        {
            // A missing FID converts to 0, and a non-numeric one throws and is swallowed, so FID
            // is 0 in both cases and the save helpers receive 0.
            FID = Convert.ToInt32(Request.Form["FID"]);
        }
        catch { }

        string sAction = Request.Form["Action"];
        string sXMLData = Request.Form["XMLData"];
        int iType = 0;
        // Response.End stops the page by raising ThreadAbortException, so nothing below runs when
        // Action or XMLData is empty; XMLData is required even for actions that ignore it, such as
        // SaveFormCSSToLib_Manage.
        if (string.IsNullOrEmpty(sXMLData) || string.IsNullOrEmpty(sAction))
        {
            Response.Write("Not Data");
            Response.End();
        }
        // Type becomes the ResType filter in the delete branches; a missing value converts to 0,
        // while a non-numeric one throws because no try surrounds this conversion.
        iType = Convert.ToInt16(Request.Form["Type"]);
        // Read only by SaveItemCSSToLib and SaveFormCSSToLib, where it is the base name of the
        // saved style.
        string sItemCSS = Request.Form["ItemCSSName"];

        // checkLimit results are read as a pair: element 0 equal to "true" lets the action
        // continue, otherwise element 1 is returned to the client as the message.
        string[] sLR = { "false", "" };
        string result = "";
        int iCount = 0;
        switch (sAction)
        {
            case "DelMyItemLib":
                // Personal delete, limited to the logged-in UID, the posted Type and Share=0, so
                // shared rows are untouched; getIDList keeps only integer IDs and yields "0" when
                // none remain, so IN(...) always has content.
                ZENTERENUnits.SqlHelper.ExecuteSql("DELETE FROM Lib WHERE UID=" + UID.ToString() + " AND ResType=" + iType.ToString()
                    + " AND LID IN(" + getIDList(sXMLData) + ") AND Share=0");
                result = "题目模板删除完成";
                break;
            case "DelMyFormLib":
                // Same statement as DelMyItemLib; the four personal delete actions differ only in
                // the message returned, and which rows go depends on the posted Type, not on the
                // action name.
                ZENTERENUnits.SqlHelper.ExecuteSql("DELETE FROM Lib WHERE UID=" + UID.ToString()
                     + " AND ResType=" + iType.ToString()
                    + " AND LID IN(" + getIDList(sXMLData) + ") AND Share=0");
                result = "问卷模板删除完成";
                break;
            case "DelMyItemCSSLib":
                ZENTERENUnits.SqlHelper.ExecuteSql("DELETE FROM Lib WHERE UID=" + UID.ToString()
                     + " AND ResType=" + iType.ToString()
                    + " AND LID IN(" + getIDList(sXMLData) + ") AND Share=0");
                result = "题目样式删除完成";
                break;
            case "DelMyFormCSSLib":
                ZENTERENUnits.SqlHelper.ExecuteSql("DELETE FROM Lib WHERE UID=" + UID.ToString()
                     + " AND ResType=" + iType.ToString()
                    + " AND LID IN(" + getIDList(sXMLData) + ") AND Share=0");
                result = "问卷样式删除完成";
                break;
            // Shared-library actions run only when Session["GID5"] is "1" and target rows with UID
            // 0 and Share=1, the same UID 0 that the _Manage saves pass to saveResToLib.
            case "DelShareItemLib":
                if (Session["GID5"].ToString() != "1")
                {
                    result = "没有权限";
                }
                else
                {
                    ZENTERENUnits.SqlHelper.ExecuteSql("DELETE FROM Lib WHERE UID=0 AND ResType=" + iType.ToString()
                    + " AND LID IN(" + getIDList(sXMLData) + ") AND Share=1");
                    result = "共享题目模板删除完成";
                }
                break;
            case "DelShareItemCSSLib":
                if (Session["GID5"].ToString() != "1")
                {
                    result = "没有权限";
                }
                else
                {
                    ZENTERENUnits.SqlHelper.ExecuteSql("DELETE FROM Lib WHERE UID=0 AND ResType=" + iType.ToString()
                    + " AND LID IN(" + getIDList(sXMLData) + ") AND Share=1");
                    result = "共享题目样式删除完成";
                }
                break;
            case "DelShareFormCSSLib":
                if (Session["GID5"].ToString() != "1")
                {
                    result = "没有权限";
                }
                else
                {
                    ZENTERENUnits.SqlHelper.ExecuteSql("DELETE FROM Lib WHERE UID=0 AND ResType=" + iType.ToString()
                    + " AND LID IN(" + getIDList(sXMLData) + ") AND Share=1");
                    result = "共享问卷样式删除完成";
                }
                break;
            case "DelShareFormLib":
                if (Session["GID5"].ToString() != "1")
                {
                    result = "没有权限";
                }
                else
                {
                    ZENTERENUnits.SqlHelper.ExecuteSql("DELETE FROM Lib WHERE UID=0 AND ResType=" + iType.ToString()
                    + " AND LID IN(" + getIDList(sXMLData) + ") AND Share=1");
                    result = "共享问卷模板删除完成";
                }
                break;
            case "SetFormShare":
                if (Session["GID5"].ToString() != "1")
                {
                    result = "没有权限";
                }
                else
                {
                    // Marks the listed Form rows shared; CancelFormShare below runs the same
                    // statement with IsShare=0.
                    ZENTERENUnits.SqlHelper.ExecuteSql("UPDATE Form SET IsShare=1 WHERE FID IN(" + getIDList(sXMLData) + ")");
                    result = "设置问卷共享完成";
                }
                break;
            case "CancelFormShare":
                if (Session["GID5"].ToString() != "1")
                {
                    result = "没有权限";
                }
                else
                {
                    ZENTERENUnits.SqlHelper.ExecuteSql("UPDATE Form SET IsShare=0 WHERE FID IN(" + getIDList(sXMLData) + ")");
                    result = "取消问卷共享完成";
                }
                break;
            case "SaveItemToLib":
                //保存题目模板
                sLR = userBll.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "ItemLib",
                    "AddLib", "", Session["GID5"].ToString() == "1", false);
                // The first check asks about the "AddLib" operation; only when it passes does the
                // code count the user's private ResType 0 rows and pass that count to a second
                // check with "Num", so the final answer can depend on how many private item
                // templates already exist.
                if (sLR[0] == "true")
                {
                    iCount = Convert.ToInt32(ZENTERENUnits.SqlHelper.GetSingle("SELECT COUNT(1) FROM Lib WHERE ResType=0 AND UID=" + UID.ToString()
                        + " AND  Share=0"));
                    sLR = userBll.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "ItemLib",
                        "Num", iCount.ToString(), Session["GID5"].ToString() == "1", false);
                    if (sLR[0] == "true")
                    {
                        // saveItemToLib saves with ResType 0 under this UID, the same rows just
                        // counted.
                        result = saveItemToLib(UID, FID, sXMLData);
                    }
                    else
                    {
                        result = sLR[1];
                    }
                }
                else
                {
                    result = sLR[1];
                }
                break;
            case "SaveItemToLib_Manage":
                if (Session["GID5"].ToString() != "1")
                {
                    result = "没有权限";
                }
                else
                {
                    // XMLData for this action has the form "IDs|XML", split apart inside
                    // saveItemToLib_Manage.
                    result = saveItemToLib_Manage(UID, FID, sXMLData);
                }
                break;
            case "SaveItemCSSToLib_Manage":
                if (Session["GID5"].ToString() != "1")
                {
                    result = "没有权限";
                }
                else
                {
                    result = saveItemCSSToLib_Manage(UID, FID, sXMLData);
                }
                break;
            case "SaveItemCSSToLib":
                //保存题目样式
                sLR = userBll.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "StyleLib",
                    "ItemStyleToLib", "", Session["GID5"].ToString() == "1", false);
                if (sLR[0] == "true")
                {
                    // Same two-step check as SaveItemToLib, but it counts private ResType 2 rows,
                    // the type saveCSSToLib is given below.
                    iCount = Convert.ToInt32(ZENTERENUnits.SqlHelper.GetSingle("SELECT COUNT(1) FROM Lib WHERE ResType=2 AND UID=" + UID.ToString()
                        + " AND  Share=0"));
                    sLR = userBll.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "StyleLib",
                        "ItemNum", iCount.ToString(), Session["GID5"].ToString() == "1", false);
                    if (sLR[0] == "true")
                    {
                        result = saveCSSToLib(UID, FID, sXMLData, sItemCSS, 2);
                    }
                    else
                    {
                        result = sLR[1];
                    }
                }
                else
                {
                    result = sLR[1];
                }
                break;
            case "SaveFormCSSToLib":
                //保存问卷样式
                sLR = userBll.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "StyleLib",
                    "FormStyleToLib", "", Session["GID5"].ToString() == "1", false);
                if (sLR[0] == "true")
                {
                    // ResType 3 here matches saveCSSToLib(..., 3), so the count and the saved rows
                    // use the same type.
                    iCount = Convert.ToInt32(ZENTERENUnits.SqlHelper.GetSingle("SELECT COUNT(1) FROM Lib WHERE ResType=3 AND UID=" + UID.ToString()
                        + " AND  Share=0"));
                    sLR = userBll.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "StyleLib",
                        "FormNum", iCount.ToString(), Session["GID5"].ToString() == "1", false);
                    if (sLR[0] == "true")
                    {
                        result = saveCSSToLib(UID, FID, sXMLData, sItemCSS, 3);
                    }
                    else
                    {
                        result = sLR[1];
                    }
                }
                else
                {
                    result = sLR[1];
                }
                break;
            case "SaveFormCSSToLib_Manage":
                if (Session["GID5"].ToString() != "1")
                {
                    result = "没有权限";
                }
                else
                {
                    // Passes UID 0 and an empty string; saveFormCSSToLib_Manage loads the form's
                    // XML from the database by FID, so the posted XMLData is not used.
                    result = saveFormCSSToLib_Manage(0, FID, "");
                }
                break;
            default:
                break;
        }
        Response.Write(result);
        Response.End();
    }

    /// <summary>
    /// 只保留以逗号分隔的整数ID
    /// </summary>
    /// <param name="sIDs"></param>
    /// <returns></returns>
    private static string getIDList(string sIDs)
    {
        string result = "";
        if (string.IsNullOrEmpty(sIDs))
        {
            return "0";
        }
        // Example: " 3,abc, 7" splits into " 3", "abc" and " 7"; trimming and TryParse keep 3 and
        // 7, giving "3,7", while "a,b" gives "0". Each kept ID is rewritten by iID.ToString, so
        // only digits and an optional minus sign reach the SQL text.
        foreach (string sID in sIDs.Split(','))
        {
            int iID;
            if (int.TryParse(sID.Trim(), out iID))
            {
                result += (result == "" ? "" : ",") + iID.ToString();
            }
        }
        return result == "" ? "0" : result;
    }

    /// <summary>
    /// 保存题目模板
    /// </summary>
    /// <param name="UID"></param>
    /// <param name="FID"></param>
    /// <param name="sXMLData"></param>
    /// <returns></returns>
    public string saveItemToLib(int UID, int FID, string sXMLData)
    {
        string result = "";
        ZENTERENUnits.ZENTERENFormXML obll = new ZENTERENFormXML();

        // Wrapping in <top> lets several sibling fragments load as one document whose root
        // children are the posted items.
        sXMLData = "<top>" + sXMLData + "</top>";
        XmlDocument xd = new XmlDocument();
        xd.LoadXml(sXMLData);
        XmlNodeList xnl = xd.FirstChild.ChildNodes;

        int iNum = 0; int iCount = 0;
        int i;
        string RName = "";
        string sXML = "";

        int tmpIID = 0;
        XmlElement xe;

        for (i = 0; i < xnl.Count; i++)
        {
            // Stores the markup inside each wrapper element, while IID and IN are read from that
            // wrapper's first child, which must be an element or the cast fails.
            sXML = xnl[i].InnerXml;
            xe = (XmlElement)xnl[i].FirstChild;
            tmpIID = Convert.ToInt32(xe.GetAttribute("IID"));
            RName = xe.GetAttribute("IN");

            // ResType 0 with the flag false for personal templates; iNum counts only the calls
            // that report success.
            if (obll.saveResToLib(UID, FID, tmpIID, 0, false, RName, sXML, true))
            {
                iNum++;
            }
        }

        // After the loop i equals the number of fragments, so the message reports submitted versus
        // saved, e.g. 3 submitted and 2 saved.
        result = "提交了:" + i.ToString() + "个题目模板，成功保存了:" + iNum.ToString() + "个";
        return result;
    }
    /// <summary>
    /// 系统管理员保存题目模板
    /// </summary>
    /// <param name="UID"></param>
    /// <param name="FID"></param>
    /// <param name="sXMLData"></param>
    /// <returns></returns>
    public string saveItemToLib_Manage(int UID, int FID, string sXMLData)
    {
        string result = "";

        // XMLData is "IDs|XML": "5,12|<...>" gives IIDString ",5,12,", and searching for ",IID,"
        // keeps IID 2 from matching inside 12; input without '|' makes IndexOf return -1 and
        // Substring throw.
        string IIDString = "," + sXMLData.Substring(0, sXMLData.IndexOf('|')) + ",";
        sXMLData = sXMLData.Substring(sXMLData.IndexOf('|') + 1);

        ZENTERENUnits.ZENTERENFormXML obll = new ZENTERENFormXML();
        XmlDocument xd = new XmlDocument();
        xd.LoadXml(sXMLData);
        // ChildNodes[1] is the document's second top-level node, such as the root element after an
        // XML declaration; its children are what the loop walks.
        XmlNodeList xnl = xd.ChildNodes[1].ChildNodes;
        XmlNodeList xnlType;

        XmlElement xe;
        int iNum = 0; int iCount = 0;
        int i, j;
        string RName = "";
        string sXML = "";

        int tmpIID = 0;
        i = 2;
        int iCount_Save = 0;
        // Visits children from index 2 through Count-4, skipping the first two and last three;
        // inside each, j starts at 1 so the first child is skipped and the rest must be elements.
        for (; i < xnl.Count - 3; i++)
        {
            xnlType = xnl[i].ChildNodes;
            j = 1;
            for (; j < xnlType.Count; j++)
            {
                xe = (XmlElement)xnlType[j];
                tmpIID = Convert.ToInt32(xe.GetAttribute("IID"));
                if (IIDString.IndexOf("," + tmpIID.ToString() + ",") >= 0)
                {
                    sXML = xnlType[j].OuterXml;
                    RName = xe.GetAttribute("IN");
                    // Names longer than 50 characters become the first 45 plus "...", 48
                    // characters in all.
                    if (RName.Length > 50)
                    {
                        RName = RName.Substring(0, 45) + "...";
                    }

                    // iCount_Save counts every matched item whether or not the save succeeds, so
                    // the summary shows requested versus saved.
                    iCount_Save++;
                    // Saves the whole element markup under UID 0 with the flag true and ResType 0.
                    if (obll.saveResToLib(0, FID, tmpIID, 0, true, RName, sXML, true))
                    {
                        iNum++;
                    }
                }
            }
        }

        result = "提交了:" + iCount_Save.ToString() + "个题目模板，成功保存了:" + iNum.ToString() + "个";

        return result;
    }
    /// <summary>
    /// 从问卷库复制样式到下级问卷题目库
    /// </summary>
    /// <param name="UID"></param>
    /// <param name="FID"></param>
    /// <param name="sXMLData"></param>
    /// <returns></returns>
    public string saveItemCSSToLib_Manage(int UID, int FID, string sXMLData)
    {
        string result = "";

        string IIDString = "," + sXMLData.Substring(0, sXMLData.IndexOf('|')) + ",";
        sXMLData = sXMLData.Substring(sXMLData.IndexOf('|') + 1);

        ZENTERENUnits.ZENTERENFormXML obll = new ZENTERENFormXML();
        XmlDocument xd = new XmlDocument();
        xd.LoadXml(sXMLData);
        XmlNodeList xnl = xd.ChildNodes[1].ChildNodes;
        XmlNodeList xnlType;

        XmlElement xe;
        int iNum = 0; int iCount = 0;
        int i, j;
        string RName = "";
        string sXML = "";

        int tmpIID = 0;
        i = 2;
        int iCount_Save = 0;
        for (; i < xnl.Count - 3; i++)
        {
            xnlType = xnl[i].ChildNodes;
            j = 1;
            for (; j < xnlType.Count; j++)
            {
                xe = (XmlElement)xnlType[j];
                tmpIID = Convert.ToInt32(xe.GetAttribute("IID"));
                if (IIDString.IndexOf("," + tmpIID.ToString() + ",") >= 0)
                {
                    sXML = "";
                    // The style text is the Value of the first child of the item's third child
                    // node; Value is null when that first child is an element, hence the null test
                    // below.
                    if (xnlType[j].ChildNodes[2].HasChildNodes)
                    {
                        sXML = xnlType[j].ChildNodes[2].FirstChild.Value;
                    }
                    RName = xe.GetAttribute("IN");
                    // Unlike the template version, names are cut to 40 characters with no
                    // ellipsis.
                    if (RName.Length > 40)
                    {
                        RName = RName.Substring(0, 40);
                    }

                    iCount_Save++;
                    // "Empty" counts as no value; only real text is wrapped in CDATA and saved as
                    // ResType 2 under UID 0.
                    if (sXML != null && sXML != "" && sXML != "Empty")
                    {
                        sXML = "<![CDATA[" + sXML + "]]>";
                        if (obll.saveResToLib(0, FID, tmpIID, 2, true, RName, sXML, true))
                        {
                            iNum++;
                            // Per-item outcomes build up as "|name:status" and are placed after
                            // the summary line at the end.
                            result += "|" + RName + ":成功";
                        }
                        else
                        {
                            result += "|" + RName + ":失败，库中已有此样式";
                        }
                    }
                    else
                    {
                        result += "|" + RName + ":失败，没有样式值";
                    }
                }
            }
        }

        result = "提交了:" + iCount_Save.ToString() + "个题目样式，成功保存了:" + iNum.ToString() + "个"
            + result;

        return result;
    }
    /// <summary>
    /// 保存问卷样式到指定问卷样式库
    /// </summary>
    /// <param name="UID"></param>
    /// <param name="FID"></param>
    /// <param name="sXMLData"></param>
    /// <returns></returns>
    public string saveFormCSSToLib_Manage(int UID, int FID, string sXMLData)
    {
        string result = "";

        string RName = "";
        string sCSSString = "";
        ZENTERENUnits.ZENTERENFormXML obll = new ZENTERENFormXML();

        // The sXMLData argument is replaced by the FormXML column of the Form row with this FID.
        sXMLData = SqlHelper.GetSingle("SELECT TOP 1 FormXML FROM Form WHERE FID=" + FID.ToString()).ToString();

        XmlDocument xd = new XmlDocument();
        xd.LoadXml(sXMLData);
        // FirstChild.NextSibling is the second top-level node; its FN attribute names the style,
        // and the first child of its last child holds the style text.
        XmlElement xe = (XmlElement)xd.FirstChild.NextSibling;
        RName = xe.GetAttribute("FN");
        if (xd.FirstChild.NextSibling.ChildNodes[xd.FirstChild.NextSibling.ChildNodes.Count - 1].HasChildNodes)
        {
            sCSSString = xd.FirstChild.NextSibling.ChildNodes[xd.FirstChild.NextSibling.ChildNodes.Count - 1].FirstChild.Value;
            if (sCSSString != "" && sCSSString != null)
            {
                // Saves as ResType 3 under UID 0, linked to the source FID; the text is passed as
                // read, without the CDATA wrapper the item version adds.
                if (obll.saveResToLib(0, FID, 0, 3, true, RName, sCSSString, true))
                {
                    result = RName + ":保存成功";
                }
                else
                {
                    result += RName + ":保存失败，库中已有此样式";
                }
            }
            else
            {
                result += RName + ":保存失败，样式值为空";
            }
        }
        else
        {
            result += RName + ":保存失败，样式值为空";
        }
        return result;
    }
    /// <summary>
    /// 保存问卷模板
    /// </summary>
    /// <param name="UID"></param>
    /// <param name="FID"></param>
    /// <param name="sXMLData"></param>
    /// <returns></returns>
    public string saveFormToLib(int UID, int FID, string sXMLData)
    {
        string result = "";
        ZENTERENUnits.ZENTERENFormXML obll = new ZENTERENFormXML();

        sXMLData = "<top>" + sXMLData + "</top>";
        XmlDocument xd = new XmlDocument();
        xd.LoadXml(sXMLData);
        XmlNodeList xnl = xd.FirstChild.ChildNodes;

        int iNum = 0; int iCount = 0;
        int i;
        string RName = "";
        string sXML = "";

        XmlElement xe;
        i = 0;
        for (; i < xnl.Count; i++)
        {
            // Each fragment is saved whole as ResType 1, named by its FN attribute, with the
            // caller's UID and the flag false as in saveItemToLib.
            sXML = xnl[i].OuterXml;
            xe = (XmlElement)xnl[i];
            RName = xe.GetAttribute("FN");

            if (obll.saveResToLib(UID, FID, 0, 1, false, RName, sXML, true))
            {
                iNum++;
            }
        }

        // i again equals the number of fragments once the loop finishes, so the message compares
        // submitted and saved form templates.
        result = "提交了:" + i.ToString() + "个问卷模板，成功保存了:" + iNum.ToString() + "个";
        return result;
    }
    /// <summary>
    /// 保存样式库
    /// </summary>
    /// <param name="UID"></param>
    /// <param name="FID"></param>
    /// <param name="sXMLData"></param>
    /// <param name="sResName"></param>
    /// <param name="iType"></param>
    /// <returns></returns>
    public string saveCSSToLib(int UID, int FID, string sXMLData, string sResName, int iType)
    {
        string result = "";
        ZENTERENUnits.ZENTERENFormXML obll = new ZENTERENFormXML();

        // Example: a 45-character name with iType 2 is cut to 40 and gets "_ItemStyle", 50
        // characters in all; any iType other than 2 gets "_FormStyle".
        if (sResName.Length > 40)
        {
            sResName = sResName.Substring(0, 40);
        }

        sResName += iType == 2 ? "_ItemStyle" : "_FormStyle";

        // The posted XML is saved as it arrives; a false return is reported to the user as a
        // same-name style already present.
        if (obll.saveResToLib(UID, FID, 0, iType, false, sResName, sXMLData, true))
        {
            result = "保存完成";
        }
        else
        {
            result = "已有同名的" + (iType == 2 ? "题目" : "问卷") + "样式，未保存成功";
        }

        return result;
    }

    /// <summary>
    /// 通过问卷ID获得样式
    /// </summary>
    /// <param name="FID"></param>
    /// <returns></returns>
    public string getFormCSS(int FID)
    {
        string result = "";
        string sXML = SqlHelper.GetSingle("SELECT TOP 1 FormXML FROM Form WHERE FID=" + FID.ToString()).ToString();
        // An empty FormXML returns "" before parsing; otherwise the style is read from the last
        // child of the second top-level node, as in saveFormCSSToLib_Manage.
        if (sXML == "")
        {
            return "";
        }
        XmlDocument xd = new XmlDocument();
        xd.LoadXml(sXML);
        if (xd.FirstChild.NextSibling.ChildNodes[xd.FirstChild.NextSibling.ChildNodes.Count - 1].HasChildNodes)
        {
            // The result stays "" when that last child has no children of its own.
            result = xd.FirstChild.NextSibling.ChildNodes[xd.FirstChild.NextSibling.ChildNodes.Count - 1].FirstChild.Value;
        }
        return result;
    }
}
