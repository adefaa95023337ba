/*
 * Fetches one answer record as XML from AnswerData, turns it into an HTML table of question labels
 * and answers, and passes the result to tools.writeMessage. createSingleDataHTML first maps every
 * option ID to its text, then pairs each question element with the data element named "F" plus its
 * IID, and picks a rendering by the question's IT attribute. sendNewAnswerContentEmail is
 * separate: it reads a form's name, answer count and owner from the database, fills a notice
 * template, and sends it by mail.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZENTERENUnits;
using System.Xml;
using System.Text;

public partial class Form_showdata : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        AnswerData ad = new AnswerData(3, 0);
        string s = ad.getSingleData("", 1, 0, "", true);
        // The XML must contain a Root/DataList/D node; otherwise SelectSingleNode returns null and
        // reading ChildNodes throws before any HTML is built.
        s=this.createSingleDataHTML(s);
        tools.writeMessage(s);
       
    }

    /// <summary>
    /// Builds one table row per question that has a matching data element. Questions without data,
    /// and data without questions, produce nothing. Choice answers are stored as option IDs and
    /// shown as option text. Free text typed by the respondent is HTML-encoded.
    /// </summary>
    public string createSingleDataHTML(string sXmlStr)
    {
        StringBuilder sb = new StringBuilder();
        XmlDocument xd = new XmlDocument();
        xd.LoadXml(sXmlStr);
        XmlNodeList xnlitemlist = xd.SelectNodes("Root/ItemList/F/P/I");
        // Only the first D node is read, so only the first answer record in the XML is shown.
        XmlNodeList xnldatalist = xd.SelectSingleNode("Root/DataList/D").ChildNodes;
        XmlNodeList xnloptionlist = xd.SelectNodes("Root/ItemList/F/P/I/OG/O");
        XmlNodeList xnllist;

        int i = 0;
        // Maps each option's OID attribute to its text across all questions. Hashtable.Add throws
        // ArgumentException if two options share an OID.
        Hashtable htOption = new Hashtable();
        // The empty key lets an unanswered choice render as an empty cell. For example, InnerText
        // "" looks up "" and yields "". An ID missing from the table returns null: ToString() then
        // throws, while plain concatenation yields an empty string.
        htOption.Add("", "");
        for (i = 0; i < xnloptionlist.Count; i++)
        {
            htOption.Add(((XmlElement)xnloptionlist[i]).GetAttribute("OID"), xnloptionlist[i].InnerText);
        }
        int j = 0;
        int k = 0;
        int l = 0;
        XmlElement xetemp,xetemp2;
        string value = "";
        string[] valuelist = new string[1];
        string iid = "";
        string value2 = "";

        // Every question is compared against every data child, so the cost grows with the product
        // of the two counts.
        for (i = 0; i < xnlitemlist.Count; i++)
        {
            xetemp = ((XmlElement)xnlitemlist[i]);
            for (j = 0; j < xnldatalist.Count; j++)
            {
                xetemp2 = ((XmlElement)xnldatalist[j]);
                // Pairing is by element name; a question with IID "12" matches the data element
                // <F12>.
                if ("F"+xetemp.GetAttribute("IID")== xetemp2.Name)
                {
                    // Unlisted IT values fall through and add no row. "16" is listed but also adds
                    // nothing.
                    switch (xetemp.GetAttribute("IT"))
                    {
                        case "16":
                            break;
                        //文字，段落，電話，數字，日期，網址            
                        case "1":
                        case "2":
                        case "3":
                        case "25":
                        case "12":
                        case "13":
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + HttpUtility.HtmlEncode(xetemp2.InnerText) + "</td></tr>");
                            break;
                        //單選,性別,檔案
                        case "4":
                        case "6":
                        case "11":
                            // The stored value is a single option ID, replaced by its text.
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + htOption[xetemp2.InnerText].ToString() + "</td></tr>");
                            break;
                        //單選搭配文本,舊版式單選搭配文本
                        case "5":
                        case "26":
                            // The extra typed text lives in a sibling element under the same D
                            // node, such as F12_Input for IID 12. If that element is absent,
                            // SelectSingleNode returns null and reading InnerText throws.
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + htOption[xetemp2.InnerText].ToString() + "<br />" + HttpUtility.HtmlEncode(xnldatalist[j].ParentNode.SelectSingleNode("F" + xetemp.GetAttribute("IID") + "_Input").InnerText) + "</td></tr>");
                            break;
                        //下拉式選單,複選
                        case "8":
                        case "10":
                            value = "";
                            // The stored value is a comma-separated ID list. For example, "3,5"
                            // gives the text for 3, a line break, the text for 5 and another line
                            // break.
                            valuelist = xetemp2.InnerText.Split(',');
                            for (k = 0; k < valuelist.Length; k++)
                            {
                                value += htOption[valuelist[k]] + "<br />";
                            }
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + value + "</td></tr>");
                            break;
                        case "9":
                            value = "";
                            // Same as the list case above, but the text from F{IID}_Input is
                            // appended after the options.
                            valuelist = xetemp2.InnerText.Split(',');
                            for (k = 0; k < valuelist.Length; k++)
                            {
                                value += htOption[valuelist[k]]+"<br />";
                            }
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + value + "<br />" + HttpUtility.HtmlEncode(xnldatalist[j].ParentNode.SelectSingleNode("F" + xetemp.GetAttribute("IID") + "_Input").InnerText) + "</td></tr>");
                            break;
                        //複選搭配文本
                        case "27":
                            value = "";
                            valuelist = xetemp2.InnerText.Split(',');
                            for (k = 0; k < valuelist.Length; k++)
                            {
                                // Each selected option has its own text element named by the IID
                                // and the option ID. For example, IID 12 with answer "3,5" reads
                                // F12_Input_3 and F12_Input_5.
                                value += htOption[valuelist[k]] + ":" + HttpUtility.HtmlEncode(xnldatalist[j].ParentNode.SelectSingleNode("F" + xetemp.GetAttribute("IID") + "_Input_"+valuelist[k]).InnerText) + "<br />";
                            }
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + value + "</td></tr>");
                            break;
                        //舊版式評分題一,二評分子項
                        //新版式配分子項
                        case "7":
                        case "22":
                            value = "";
                            // Sub-items sit under SIG/SI on the question. Each SIID names its own
                            // data element F{SIID} beside the question's data, and each becomes a
                            // row of a nested table.
                            xnllist = xetemp.SelectNodes("SIG/SI");
                            for (k = 0; k < xnllist.Count; k++)
                            {
                                iid = ((XmlElement)xnllist[k]).GetAttribute("SIID");
                                // Each sub-item holds one option ID, looked up like a single
                                // choice.
                                value += "<tr><td>" + xnllist[k].InnerText + "</td><td>" + htOption[xnldatalist[j].ParentNode.SelectSingleNode("F" + iid).InnerText].ToString() + "</td></tr>";
                            }
                            value = "<table>" + value + "</table>";
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + value + "</td></tr>");


                            break;
                        //新版式多選子項
                        case "15":
                            value = "";
                            xnllist = xetemp.SelectNodes("SIG/SI");
                            for (k = 0; k < xnllist.Count; k++)
                            {
                                iid = ((XmlElement)xnllist[k]).GetAttribute("SIID");
                                // Each sub-item holds its own comma-separated list of option IDs.
                                valuelist = xnldatalist[j].ParentNode.SelectSingleNode("F" + iid).InnerText.Split(',');
                                value2 = "";
                                for (l = 0; l < valuelist.Length; l++)
                                {
                                    value2 = value2 +htOption[ valuelist[l]] + "<br />" ;
                                }
                                value += "<tr><td>" + xnllist[k].InnerText + "</td><td>" + value2 + "</td></tr>";
                            }
                            value = "<table>" + value + "</table>";
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + value + "</td></tr>");
                            break;
                        //新版式排序子項
                        case "19":
                            value = "";
                            xnllist = xetemp.SelectNodes("SIG/SI");
                            for (k = 0; k < xnllist.Count; k++)
                            {
                                iid = ((XmlElement)xnllist[k]).GetAttribute("SIID");
                                // Each row shows the chosen option text, a colon, then the encoded
                                // text from F{SIID}_Input.
                                value += "<tr><td>" + xnllist[k].InnerText + "</td><td>" + htOption[xnldatalist[j].ParentNode.SelectSingleNode("F" + iid).InnerText].ToString() + ":" + HttpUtility.HtmlEncode(xnldatalist[j].ParentNode.SelectSingleNode("F" + iid + "_Input").InnerText) + "</td></tr>";
                            }
                            value = "<table>" + value + "</table>";
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + value + "</td></tr>");


                            break;
                        case "20":
                            value = "";
                            xnllist = xetemp.SelectNodes("SIG/SI");
                            for (k = 0; k < xnllist.Count; k++)
                            {
                                iid = ((XmlElement)xnllist[k]).GetAttribute("SIID");
                                valuelist = xnldatalist[j].ParentNode.SelectSingleNode("F" + iid).InnerText.Split(',');
                                value2 = "";
                                for (l = 0; l < valuelist.Length; l++)
                                {
                                    value2 = value2 + htOption[valuelist[l]] + "<br />";
                                }
                                // The sub-item's typed text goes after its option list, following
                                // the last line break.
                                value2 = value2 + HttpUtility.HtmlEncode(xnldatalist[j].ParentNode.SelectSingleNode("F" + iid + "_Input").InnerText);
                                value += "<tr><td>" + xnllist[k].InnerText + "</td><td>" + value2 + "</td></tr>";
                            }
                            value = "<table>" + value + "</table>";
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + value + "</td></tr>");
                            break;
                        //舊版式矩陣子項
                        case "21":
                            value = "";
                            xnllist = xetemp.SelectNodes("SIG/SI");
                            for (k = 0; k < xnllist.Count; k++)
                            {
                                iid = ((XmlElement)xnllist[k]).GetAttribute("SIID");
                                // Sub-item values are shown as encoded raw text with no option
                                // lookup.
                                value += "<tr><td>" + xnllist[k].InnerText + "</td><td>" + HttpUtility.HtmlEncode(xnldatalist[j].ParentNode.SelectSingleNode("F" + iid).InnerText) + "</td></tr>";
                            }
                            value = "<table>" + value + "</table>";
                            sb.Append("<tr><td>" + xetemp.GetAttribute("IN") + "</td><td>" + value + "</td></tr>");
                            break;
                    }
                }
            }
        }
        // If nothing matched, the result is an empty "<table></table>".
        return "<table>"+sb.ToString()+"</table>";
    }



	public void sendNewAnswerContentEmail(int FID, int UID,int GUID, string sEmail_Manage, string sEmail_Member)
	{
        //取得系統的時間
        DateTime now = DateTime.Now;
        String sFormName = "";
        String sDataNum = "";
        String sUsername = "";
        //取出FID表單設定檔資料
        DataTable dtFormData = SqlHelper.Query("SELECT TOP 1 FormName,DataNum,UserName FROM Form F INNER JOIN UT ON F.UID=UT.UID WHERE FID=" + FID.ToString()).Tables[0];
        // With no row, all three strings stay empty, and the placeholders and recipient below get
        // empty text.
        if (dtFormData.Rows.Count== 1)
        {
            sFormName = dtFormData.Rows[0]["FormName"].ToString();
            sDataNum = dtFormData.Rows[0]["DataNum"].ToString();
            sUsername = dtFormData.Rows[0]["UserName"].ToString();
        }
        //取出NewAnswerNotice的訊息內容
        ZENTERENUser ou = new ZENTERENUser();
        string sMessage = ou.getRunData(2, "NewAnswerNotice");
        // The stored notice is "subject|body". Without a '|', IndexOf returns -1 and Substring(0,
        // -1) throws ArgumentOutOfRangeException.
        String ssubject = sMessage.Substring(0, sMessage.IndexOf('|'));
        //module內容
        sMessage = sMessage.Substring(sMessage.IndexOf('|') + 1);
        // The [$Email$] placeholder gets the same UserName that is used as the recipient below.
        sMessage = sMessage.Replace("[$Email$]",sUsername);
        sMessage = sMessage.Replace("[$FormName$]", sFormName);
        sMessage = sMessage.Replace("[$AnswerNum$]", sDataNum);
        // "{0:D}" is the long date pattern of the current culture. [$Time$] below gets the full
        // default date-and-time string.
        sMessage = sMessage.Replace("[$Date$]", string.Format("{0:D}", now));
        sMessage = sMessage.Replace("[$Time$]", now.ToString());
        //取出email設定檔資料

        //sendEmail
        string hostdata = tools.getWebConfigKeyContent("EmailPost");
        // The EmailPost setting must split into at least three '|'-separated parts, or the
        // indexing below throws IndexOutOfRangeException.
        string[] hostinf = hostdata.Split('|');
        // Part 1 is the first constructor argument and also the first argument of sendMail. Part 0
        // is the third constructor argument.
        ZENTERENEmail mailService = new ZENTERENEmail(hostinf[1], hostinf[2], hostinf[0]);
        mailService.sendMail(hostinf[1], sUsername, ssubject, sMessage);
    }




}
