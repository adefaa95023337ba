/*
 * Builds the scoring-result page for one stored answer to a questionnaire set up as a test.
 * Page_Load reads the form and answer ids from the request and loads the form's row through
 * getFormInfo. It then checks the edit status, deletion flag and switch settings, picks the answer
 * row and gets a rating XML string from FormStatistics. createResult turns that XML into the HTML
 * placed in Result, and getFormInfo must run first because every later check indexes its array.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

public class Form_CRating : System.Web.UI.Page
{
    protected Form_CTop Top;
    /// <summary>
    /// Container whose InnerHtml receives either a notice or the rendered scores.
    /// </summary>
    protected HtmlGenericControl Result;
    protected Form_Bottom Bottom1;

    /// <summary>
    /// 页面加载
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        int FID = 0;
        int ID = 0;
        int GUID = 0;
        try
        {
            // Convert.ToInt32 turns a missing (null) parameter into 0, so the catch only runs for
            // non-numeric or overflowing text.
            FID = Convert.ToInt32(Request["fid"]);
        }
        catch
        {
            ZENTERENUnits.tools.writeMessage("未找到问卷");
        }
        try
        {
            ID = Convert.ToInt32(Request["id"]);
        }
        catch
        {
            ZENTERENUnits.tools.writeMessage("未找到数据");
        }
        // Array slots follow getFormInfo's column order: 0 UID, 1 FormName, 2 EditStatus, 3
        // SwitchStatus, 5 LogicDel.
        string[] formInfo = getFormInfo(FID);
        if (formInfo == null)
        {
            ZENTERENUnits.tools.writeXMLStr("<R>Not Form</R>");
        }
        int uID = Convert.ToInt32(formInfo[0]);
        // Only an EditStatus of exactly "2" gets past this check.
        if (formInfo[2] != "2")
        {
            ZENTERENUnits.tools.writeXMLStr("<R>Not Create</R>");
        }
        if(formInfo[5] != "0")
        {
            ZENTERENUnits.tools.writeXMLStr("<R>LogicDel</R>");
        }
        string sWConfig = formInfo[3];
        // SwitchStatus is a '|'-separated list: field 10 must be "1" for test mode, and field 21
        // is a string of one-character flags.
        string[] WCN = sWConfig.Split('|');
        if (WCN[10] != "1")
        {
            Result.InnerHtml = "<div style='margin:10px;text-align:center;height:100px;'><img src='../form/img/Sigh.gif' /><br />问卷没有配置为试卷，不能实现评分功能</div>";
            return;
        }
        // With flag text "1000003", flag 0 is '1' so data is open, and flag 6 is '3' so only the
        // respondent may view.
        char[] switchFlags = WCN[21].ToCharArray();
        switch (switchFlags[0].ToString())
        {
            case "0":
                Result.InnerHtml = "<div style='margin:10px;text-align:center;height:100px;'><img src='../form/img/Sigh.gif' /><br />未开放数据</div>";
                return;
        }
        //authorize
        int dataID = 0;
        // Flag 6 controls the score sheet: '0' closes it, '3' limits it to the respondent's own
        // row, and any other value lets the request's id through.
        switch (switchFlags[6].ToString())
        {
            case "0":
                Result.InnerHtml = "<div style='margin:10px;text-align:center;height:100px;'><img src='../form/img/Sigh.gif' /><br />未开放评分表</div>";
                return;
            case "3":
                if (GUID <= 0)
                {
                    Result.InnerHtml = "<div style='margin:10px;text-align:center;height:100px;'><img src='../form/img/Sigh.gif' /><br />仅答卷者可以查看</div>";
                    return;
                }
                // Each form keeps its answers in its own table named Z plus the FID, e.g. Z12 for
                // FID 12.
                object obj = ZENTERENUnits.SqlHelper.GetSingle("SELECT TOP 1 ID FROM Z" + FID.ToString() + " WHERE GUID=" + GUID.ToString());
                if (obj != null)
                {
                    dataID = Convert.ToInt32(obj);
                }
                else
                {
                    Result.InnerHtml = "<div style='margin:10px;text-align:center;height:100px;'><img src='../form/img/Sigh.gif' /><br />仅答卷者可以查看</div>";
                    return;
                }
                break;
        }
        //stat
        ZENTERENUnits.FormStatistics stat = new ZENTERENUnits.FormStatistics(FID, uID == 0 ? -1 : uID, 0, true);
     
        //Get Result
        ID = dataID == 0 ? ID : dataID;
        // With no usable id, the answer with the highest ID, the newest, is shown.
        if (ID <= 0)
        {
            ID = Convert.ToInt32(ZENTERENUnits.SqlHelper.GetSingle("SELECT TOP 1 ID FROM Z" + FID.ToString() + " ORDER BY ID DESC"));
        }
        // Returns an XML string that createResult parses.
        string result = stat.getRatingResult(ID);
        // Without a stat or form the reply ("Not Stat"/"Not Data") is written as it is.
        if (!stat.isStatSuccess_ || !stat.isHasForm_)
        {
            ZENTERENUnits.tools.writeXMLStr(result);
        }
        // formInfo[1], the form name, becomes the page title.
        Result.InnerHtml =  createResult(result, formInfo[1]);
    }
    /// <summary>
    /// 创建可视化结果
    /// </summary>
    protected string createResult(string s, string sFN)
    {
        // Expects a root whose first child holds header text, second a bottom template, and each
        // later child a scored item with Name and Point attributes.
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        XmlDocument xmld = new XmlDocument();
        xmld.LoadXml(s);
        XmlNodeList xmln = xmld.FirstChild.ChildNodes;
        sb.Append("<div style='width:700px;margin:auto auto;padding:10px'>");
        sb.Append("<div style='' class='TitleView'>" + HttpUtility.HtmlEncode(sFN) + "<br />评分结果</div>");
        sb.Append("<div style='' class='HeadView'>" + xmln[0].FirstChild.InnerText + "</div>");
        XmlElement xmle;
        // The template holds [$ResultN$] and [$PointN$] placeholders, where N is i-1, so the third
        // child (i=2) fills [$Result1$] and [$Point1$].
        string otxt = xmln[1].FirstChild.InnerText;
        for (int i = 2; i < xmln.Count; i++)
        {
            xmle = (XmlElement)(xmln[i]);
            sb.Append("<fieldset style='margin:5px;padding:5px' class='BodyView'>" +
                "<legend style='font-weight:bold'>" + HttpUtility.HtmlEncode(xmle.GetAttribute("Name")) + "</legend>" +
                "<div style='margin:5px' class='PointView'>得分:" + xmle.GetAttribute("Point") + "</div>" +
                "<div style='margin:5px' class='ResultView'>" + xmle.InnerText + "</div></fieldset>");
            otxt = otxt.Replace("[$Result" + Convert.ToString(i - 1) + "$]", xmle.InnerText);
            otxt = otxt.Replace("[$Point" + Convert.ToString(i - 1) + "$]", xmle.GetAttribute("Point"));
        }
        sb.Append("<div style='padding:10px;margin:5px' class='BottomView'>" + otxt + "</div>");
        sb.Append("</div>");
        return sb.ToString();
    }
    /// <summary>
    /// 获取form表的信息
    /// </summary>
    protected string[] getFormInfo(int FID)
    {
        
        // Seven slots, filled in the order of the SELECT columns.
        string[] ss = new string[7];
        DataTable dt = ZENTERENUnits.SqlHelper.Query("SELECT TOP 1 UID,FormName,EditStatus,SwitchStatus,ActiveStatus,LogicDel,DataNum FROM Form WHERE FID=" + FID.ToString()).Tables[0];
        if (dt.Rows.Count == 1)
        {
            ss[0] = dt.Rows[0]["UID"].ToString();
            ss[1] = dt.Rows[0]["FormName"].ToString();
            ss[2] = dt.Rows[0]["EditStatus"].ToString();
            ss[3] = dt.Rows[0]["SwitchStatus"].ToString();
            ss[4] = dt.Rows[0]["ActiveStatus"].ToString();
            ss[5] = dt.Rows[0]["LogicDel"].ToString();
            ss[6] = dt.Rows[0]["DataNum"].ToString();
        }
        // TOP 1 allows at most one row, so null means no form has this FID.
        return dt.Rows.Count == 1 ? ss : null;
    }
}
