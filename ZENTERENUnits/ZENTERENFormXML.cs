/*
 * Reads and rewrites form definitions stored as XML under a root element F, and turns them into
 * HTML, JavaScript and database records. One XmlDocument field is reloaded by most methods, so
 * each call replaces the document that earlier calls left behind. Children of F are reached by
 * position: the first two and the last three are head, title and foot parts, and the ones between
 * are pages. Each page holds page text followed by items. The SwitchValue attribute is a
 * pipe-separated list whose positions follow the name list in doFormSwitchValue.
 */
using System;
using System.Xml;
using System.Data.OleDb;
using System.Text;

namespace ZENTERENUnits
{
public class ZENTERENFormXML
{
	/// <summary>
	/// Shared working document. It is returned by xmlDoc_ and overwritten by the loading methods
	/// and by converFormXMLToMinFormXML.
	/// </summary>
	private XmlDocument xmlDoc = new XmlDocument();
	public ZENTERENFormXML()
	{ }
	public ZENTERENFormXML(string sXML)
	{
		xmlDoc.LoadXml(sXML);

	}
	public XmlDocument xmlDoc_
	{
		get
		{
			return xmlDoc;
		}
	}
	/// <summary>
	/// Looks up comma-separated attribute names on the root F of the current document, in the order
	/// given; a missing name yields an empty string. An empty sField returns every attribute value
	/// in document order instead.
	/// </summary>
	public string[] getFormAttribute(string sField)
	{
		string[] saryFA;
		int i = 0;
		XmlElement xmlele = (XmlElement)xmlDoc.SelectSingleNode("F");
		if (sField != "")
		{
			saryFA = new string[sField.Split(',').Length];
			saryFA = sField.Split(',');
			for (i = 0; i < saryFA.Length; i++)
			{
				saryFA[i] = xmlele.GetAttribute(saryFA[i]);
			}

		}
		else
		{
			XmlAttributeCollection attCol = xmlele.Attributes;
			saryFA = new string[attCol.Count];
			for (i = 0; i < saryFA.Length; i++)
			{
				saryFA[i] = attCol[i].Value;
			}
		}
		return saryFA;
	}
	/// <summary>
	/// Same lookup as the one-argument overload, but it first loads sXML into the shared document
	/// and splits names on '|' rather than ','.
	/// </summary>
	public string[] getFormAttribute(string sField, string sXML)
	{
		string[] saryFA = new string[1];
		int i = 0;
		xmlDoc.LoadXml(sXML);
		XmlElement xmlele = (XmlElement)xmlDoc.SelectSingleNode("F");
		if (sField != "")
		{
			saryFA = sField.Split('|');
			for (i = 0; i < saryFA.Length; i++)
			{
				saryFA[i] = xmlele.GetAttribute(saryFA[i]);
			}

		}
		else
		{
			XmlAttributeCollection attCol = xmlele.Attributes;
			saryFA = new string[attCol.Count];
			for (i = 0; i < saryFA.Length; i++)
			{
				saryFA[i] = attCol[i].Value;
			}
		}
		return saryFA;
	}
	/// <summary>
	/// Sets or adds one attribute on the root F and returns the whole serialized document.
	/// </summary>
	public string updateFormXMLField(string sXML, string sField, string sValue)
	{
		xmlDoc.LoadXml(sXML);
		XmlElement xmlele = (XmlElement)xmlDoc.SelectSingleNode("F");
		xmlele.SetAttribute(sField, sValue);
		return xmlDoc.OuterXml;

	}
	/// <summary>
	/// Copies the text content of source into target's structure: head, title, foot parts, CSS,
	/// three root attributes, page text and each item's first child. Target supplies the page and
	/// item counts, so source needs at least as many pages and items in each page.
	/// </summary>
	public string updateFormXML(string sXMLSource, string sXMLTarget)
	{
		XmlDocument xmlDocSource = new XmlDocument();
		XmlDocument xmlDocTarget = new XmlDocument();
		xmlDocSource.LoadXml(sXMLSource);
		xmlDocTarget.LoadXml(sXMLTarget);
		XmlElement xmlele = (XmlElement)xmlDocSource.SelectSingleNode("F");
		XmlElement xmleleTarget = (XmlElement)xmlDocTarget.SelectSingleNode("F");
		XmlNodeList xmlChildList = xmlele.ChildNodes;
		XmlNodeList xmlChildListTarget = xmleleTarget.ChildNodes;
		xmlChildListTarget[0].InnerXml = xmlChildList[0].InnerXml;//ResizedText
		xmlChildListTarget[1].InnerXml = xmlChildList[1].InnerXml;//TitleData
		// Foot parts are counted from the end, so pages between them can vary in number.
		xmlChildListTarget[xmlChildListTarget.Count - 2].InnerXml = xmlChildList[xmlChildList.Count - 2].InnerXml;//FootText
		xmlChildListTarget[xmlChildListTarget.Count - 3].InnerXml = xmlChildList[xmlChildList.Count - 3].InnerXml;//FootData
		xmlDocTarget.SelectSingleNode("F/CSS").InnerXml = xmlDocSource.SelectSingleNode("F/CSS").InnerXml;
		string[] saryCopiedAttr = { "FN", "TempPage", "SwitchValue" };
		XmlNodeList xnlPage, xnlPageTarget;
		int i, j = 0;
		for (i = 0; i < saryCopiedAttr.Length; i++)
		{
			xmleleTarget.SetAttribute(saryCopiedAttr[i], xmlele.GetAttribute(saryCopiedAttr[i]));
		}
		// Pages run from index 2 up to Count-4; for example, 7 children give pages at 2 and 3.
		for (i = 2; i < xmlChildListTarget.Count - 3; i++)
		{ 
				xnlPageTarget = xmlChildListTarget[i].ChildNodes;
				xnlPage = xmlChildList[i].ChildNodes;
				xnlPageTarget[0].InnerXml = xnlPage[0].InnerXml;//page
				for (j = 1; j < xnlPageTarget.Count; j++)//item
				{
					xnlPageTarget[j].FirstChild.InnerXml = xnlPage[j].FirstChild.InnerXml;
				}
		}
		return xmlDocTarget.OuterXml;
	}
	/// <summary>
	/// Builds the form's HTML body and returns it together with the CSS text as a two-element
	/// array. isPreview only changes the form's action URL.
	/// </summary>
	public string[] createFormBodyXML(string sFormXML, bool isPreview)
	{
        StringBuilder sbBodyString = new StringBuilder();
		int i = 0;
		xmlDoc.LoadXml(sFormXML);
		XmlElement xmlele = (XmlElement)xmlDoc.SelectSingleNode("F");
		XmlNodeList xmlChildList = xmlele.ChildNodes;
		string[] sarySwitchValue = xmlele.GetAttribute("SwitchValue").Split('|');
		XmlNodeList xnlPage;
        sbBodyString.Append("\r\n<form id=\"oqssform\" action=\""+(isPreview?"PreviewSubmit.aspx":"../../sf.aspx")+"\" method=\"post\"  enctype=\"multipart/form-data\">\r\n" +
			"<div id='PageHead' class='PageHead'>" + xmlChildList[0].InnerText + "</div>\r\n" +
			"<div id=\"FormTitle\"  class=\"FormTitle\">" + xmlele.GetAttribute("FN") + "</div>");
		// Page divs are numbered from 1, so the child at index 2 becomes Page_1, and only that
		// first page gets the title text from child 1 prepended.
		for (i = 2; i < xmlChildList.Count - 3; i++)
		{
			xnlPage = xmlChildList[i].ChildNodes;
            sbBodyString.Append("<div id='Page_" + Convert.ToString(i - 1) + "' class='FormPage'>\r\n<div class='PageContent'>" + ((i == 2) ? xmlChildList[1].InnerText + "" : "") + xnlPage[0].InnerText + "</div>\r\n");

            // Item 0 of a page is its text; each later item contributes its first child's text
            // plus a spacer div.
            for (int j = 1; j < xnlPage.Count; j++)
			{
                sbBodyString.Append(xnlPage[j].FirstChild.InnerText + "<div class=\"ItemBlank\"></div>\r\n");
			}
            sbBodyString.Append("</div>\r\n");
		}
        // SwitchValue positions 34 to 36 line up with Prop_PreviousBtText, Prop_NextBtText and
        // Prop_SubmitBtText in doFormSwitchValue's list, so they supply the button captions.
        sbBodyString.Append("<div id='PageFoot' class='PageFoot'>" + xmlChildList[xmlChildList.Count - 3].InnerText + "</div>\r\n<div id=\"doaction\">" +
			"<input type=\"button\" name=\"PreviousBt\" id=\"PreviousBt\"  value=\"" + sarySwitchValue[34] + "\" class=\"PreviousBt\" />"+
			"<input type=\"button\" name=\"NextBt\" id=\"NextBt\" value=\"" + sarySwitchValue[35] + "\" class=\"NextBt\" />"+
			"<input type=\"submit\" name=\"SubmitBt\" id=\"SubmitBt\" value=\"" + sarySwitchValue[36] + "\" class=\"SubmitBt\" />"+
			"</div>\r\n"+
            "<input style='display:none' type=\"hidden\" name=\"FID\" value=\"" + xmlele.GetAttribute("FID") + "\" />\r\n</form>");
		string[] saryResult = new string[2];
        saryResult[0] = sbBodyString.ToString();
		saryResult[1] = xmlDoc.SelectSingleNode("F/CSS").InnerText;
		return saryResult;
	} 
	/// <summary>
	/// 将FormXML生成为MinformXML
	/// </summary>
	/// <param name="sFormXML"></param>
	/// <returns></returns>
	public XmlDocument converFormXMLToMinFormXML(string sFormXML)
	{
		xmlDoc.LoadXml(sFormXML);
		// ChildNodes[1] takes the second top-level node as the root, assuming one node, such as
		// the XML declaration, comes before it.
		XmlNode xml = xmlDoc.ChildNodes[1];
		// Drops the first two children. After the last child is removed, LastChild.PreviousSibling
		// is the third child from the original end, so the child second from the end is kept.
		xml.RemoveChild(xml.FirstChild);
		xml.RemoveChild(xml.FirstChild);
		xml.RemoveChild(xml.LastChild);
		xml.RemoveChild(xml.LastChild.PreviousSibling);
		XmlNodeList xmlList = xml.ChildNodes;
		XmlNodeList xmlItemList;
		int i = 0, j = 0;
		for (i = 0; i < xmlList.Count; i++)
		{
			if (xmlList[i].Name == "P")
			{
				// Each remaining page loses its page text, and each of its items loses its first
				// three children.
				xmlList[i].RemoveChild(xmlList[i].FirstChild);
				xmlItemList = xmlList[i].ChildNodes;
				for (j = 0; j < xmlItemList.Count; j++)
				{
					xmlItemList[j].RemoveChild(xmlItemList[j].FirstChild);
					xmlItemList[j].RemoveChild(xmlItemList[j].FirstChild);
					xmlItemList[j].RemoveChild(xmlItemList[j].FirstChild);
				}
			}
		}
		XmlNode xnExpand = xmlDoc.FirstChild.NextSibling.SelectSingleNode("Expand");
		// Adds empty PageFunction slots, which updatePageFunction later fills by name through
		// Expand/PageFunction/<field>.
		xnExpand.InnerXml = xnExpand.InnerXml + "<PageFunction><Card></Card><DataList></DataList><ExportData></ExportData><Report></Report><OptionCode></OptionCode><FilterList></FilterList></PageFunction>";
		return xmlDoc;
	}
	/// <summary>
	/// Reads the stored form file, replaces the inner XML of one PageFunction child named by
	/// sUpdateField, and writes the document back to the same path.
	/// </summary>
	public string updatePageFunction(int UID, int FID, string sUpdateField, string sValue)
	{
		string Err = "";
		FileOption fo = new FileOption();
		xmlDoc.LoadXml(getFormXMLFromFile(UID, FID));
		xmlDoc.ChildNodes[1].SelectSingleNode("Expand/PageFunction/" + sUpdateField).InnerXml = sValue;
		fo.createFile(fo.getUserServerPath("a.htm", 1, UID) + "\\f" + FID.ToString() + ".cs", xmlDoc.OuterXml);
		return Err;
	}
	public string getFormXMLFromFile(int UID, int FID)
	{
		FileOption fo = new FileOption();
		string sFilePath = fo.getUserServerPath("a.htm", 1, UID) + "\\f" + FID.ToString() + ".cs";
		return fo.readFile(sFilePath);
	}
	/// <summary>
	/// When isCheckHasForm is set, returns an empty string unless the Form table has a row for this
	/// UID and FID with EditStatus 2.
	/// </summary>
	public string getFormXMLFromFile(int UID, int FID,bool isCheckHasForm)
	{
		if (isCheckHasForm)
		{
			if (Convert.ToInt32(SqlHelper.GetSingle("SELECT COUNT(1)  FROM Form WHERE UID=" + UID + " AND FID=" + FID + " AND EditStatus=2")) <= 0)
			{ 
				return "";
			}
		}
		FileOption fo = new FileOption();
		string sFilePath = fo.getUserServerPath("a.htm", 1, UID) + "\\f" + FID.ToString() + ".cs";
		return fo.readFile(sFilePath);
	}  
	/// <summary>
	/// Replaces SwitchValue entries by name: position i of sSwitchValue belongs to the i-th name
	/// below. For example, target "Prop_Active" with value "1" sets position 2 to "1". Unknown
	/// targets are ignored, and when a name is targeted twice the later value wins.
	/// </summary>
	public string doFormSwitchValue(string sSwitchValue, string sSetValue, string sSetTarget)
	{
		string sArySwitch = "Prop_LimitAnswerNum|Prop_AnswerNum|Prop_Active|Prop_CheckCode|Prop_UseFormPSW|" +
				  "Prop_FormPSW|Prop_UseOncePSW|Prop_AnswerPoint|Prop_AnswerEmailNotice|Prop_EnAssignAnswer|" +
				   "Prop_IsTestPaper|Prop_Lan|Prop_IPRepeat|Prop_IPLimit|Prop_AnonymousAnswer|Prop_UseEnEndDate|" +
			     "Prop_EndDate|Prop_UseStartDate|Prop_StartDate|Prop_EndPage|Prop_SubmitToURL|Prop_DataAuth|" +
				 "Prop_TipsMode|Prop_UsePreviousBt|Prop_ProgressDisplay|Prop_EnNotRepeatField|Prop_Quota|" +
				   "Prop_RecordIP|Prop_RecordDate|Prop_EnSubmitStatus|Prop_SubmitStatusText|Prop_FormClass|" +
				   "Prop_IPStageLimit|Prop_IPStage|Prop_PreviousBtText|Prop_NextBtText|Prop_SubmitBtText";
		string[] sArySwitchs = sArySwitch.Split('|');
		string[] sAryValues = sSwitchValue.Split('|');
		string[] sArySetValues = sSetValue.Split('|');
		string[] sArySetTargets = sSetTarget.Split('|');
		int j = 0, i = 0;
		for (i = 0; i < sArySwitchs.Length; i++)
		{
			for (j = 0; j < sArySetTargets.Length; j++)
			{
				if (sArySwitchs[i] == sArySetTargets[j])
				{
					// sSwitchValue needs an entry at every position whose name is targeted, or
					// this index is out of range.
					sAryValues[i] = sArySetValues[j];
				}
			}
		}
		return String.Join("|", sAryValues);
	}
	/// <summary>
	/// Emits JavaScript assignments on F: page count, selected switches, one F.I entry per item,
	/// options, sub-items, Expand texts and answer quotes. The document must have its root as the
	/// second top-level node and an Expand child with at least eight children.
	/// </summary>
	public string xmlToJs(XmlDocument xml)
	{
		StringBuilder sb = new StringBuilder();
        StringBuilder sbIIDList = new StringBuilder();
		XmlNode xnF = xml.ChildNodes[1];
		XmlElement F = (XmlElement)xnF;
		XmlNodeList xnlPP = xnF.SelectSingleNode("Expand").ChildNodes;//扩展属性（存储的是逻辑判断，引用脚本等内容）
		sb.Append("\r\nF.iPageNum=" + F.GetAttribute("PageNum") + ";\r\n");
        string[] sarySwitchValue = F.GetAttribute("SwitchValue").Split('|');
        // Positions 3, 6, 22, 23, 24 and 29 are written bare; position 30 is quoted as a string.
        sb.Append("F.aSwitchValue=[" + sarySwitchValue[3]+","+sarySwitchValue[6]+","+sarySwitchValue[22]+","+
			sarySwitchValue[23]+","+sarySwitchValue[24]+","+sarySwitchValue[29]+",'"+sarySwitchValue[30]+"'];");
		string sIID = "";
		string sIT = "";
		int i = 0;
		XmlNodeList xnlPI = xnF.SelectNodes("P/I");//所有题目节点（不含题干）
		for (i = 0; i < xnlPI.Count; i++)
		{
			XmlElement xnePI = (XmlElement)xnlPI[i];
			sIID = xnePI.GetAttribute("IID");
			sIT = xnePI.GetAttribute("IT");
            sbIIDList.Append(sIID + ",");
            // Backslashes are doubled before quotes are escaped, so the added escape characters
            // are not doubled again.
            sb.Append("F.I[" + sIID + "]=[" + sIT + ",'"+ xnePI.GetAttribute("IN").Replace("\\", "\\\\").Replace("'", "\\'") + "',0," +
				xnePI.GetAttribute("PageNo") + ",'" + xnePI.GetAttribute("DF") + "'," +
                "'" + xnePI.GetAttribute("OS") + "','" + xnePI.GetAttribute("SI") + "','" +
				xnePI.GetAttribute("SO") + "','"+ xnePI.GetAttribute("BT") + "'];\r\n");
			// Wrapping both sides in commas makes the type match whole numbers only, so type 1
			// does not match inside ",10,".
			if (",4,5,6,7,8,9,10,11,12,15,16,19,20,22,23,26,27,".IndexOf(","+sIT+",")>=0)
			{
				//拥有选项内容的题目类型
				sb.Append(getOptionJsStr(xnlPI[i].ChildNodes[3], sIID, "0"));
			}
			if (",18,24,".IndexOf(","+sIT+",")>=0)
			{
				//拥有选项内容并且将其选项内容垂直为列的题目类型
				sb.Append(getOptionJsStr(xnlPI[i].ChildNodes[5], sIID, "1"));
			}
			if (",7,15,16,18,19,20,21,22,24,".IndexOf(","+sIT+",")>=0)
			{
				//说明：以下这些类型header为1列，header的子项为多列，body为多行并且body的子项为粒度不知道的子项
				//拥有子选项的题目类型,  注意，拥有子项，不意味着本身需要子项的细分粒度，比如左侧输入，右侧输入就不需要细分粒度
				sb.Append(getSubItemJsStr(xnlPI[i].ChildNodes[4], sIID, sIT));
			}
		}
		// Expand children 0 to 5 and 7 are read by position, and child 6 is not used; an empty
		// node becomes an empty string.
		sb.Append("F.sLogic='" + (xnlPP[0].HasChildNodes ? xnlPP[0].FirstChild.Value : "") + "';");
		sb.Append("F.sItemLogic='" + (xnlPP[1].HasChildNodes ? xnlPP[1].FirstChild.Value : "") + "';");
		sb.Append("F.sURLPara='" + (xnlPP[2].HasChildNodes ? xnlPP[2].FirstChild.Value : "") + "';");
		sb.Append("F.sDropDownBox='" + (xnlPP[3].HasChildNodes ? xnlPP[3].FirstChild.Value : "") + "';");
		sb.Append("F.sMultiReject='" + (xnlPP[4].HasChildNodes ? xnlPP[4].FirstChild.Value : "") + "';");
        sb.Append("F.sPSK='" + (xnlPP[5].HasChildNodes ? xnlPP[5].FirstChild.Value : "") + "';");
        string sIIDList = sbIIDList.ToString();
        // Removes the trailing comma left by the loop; with no items the list stays empty.
        if (sIIDList.Length > 0)
        {
            sIIDList = sIIDList.Substring(0,sIIDList.Length-1);
        }
        sb.Append("F.sIList='"+ sIIDList + "';");
		sb.Append(getAnswerQuoteJs(xnlPP[7]));//答案引用
		return sb.ToString();
	}
	/// <summary>
	/// Writes one F.aAnswerQuote entry per child, indexed from 0. Only ShowedItem is quoted, so the
	/// other three attributes are written as bare JavaScript values.
	/// </summary>
	public string getAnswerQuoteJs(XmlNode xn)
	{
		string sReturn = "";
		XmlNodeList xnl = xn.ChildNodes;
		for (int i = 0; i < xnl.Count; i++)
		{
			XmlElement xe = (XmlElement)xnl[i];
			sReturn += "F.aAnswerQuote[" + i.ToString() + "]=['" + xe.GetAttribute("ShowedItem")
				+ "'," + xe.GetAttribute("AnswerQuoteContainer") + "," + xe.GetAttribute("ShowItemName")
				+ "," + xe.GetAttribute("ShowMultiAnswer") + "];";
		}
		return sReturn;
	}
	/// <summary>
	/// Uses each option's first attribute as its key. The closing text is built once; for example,
	/// sIID "12" and flag "0" give ",12,0];" after every option text.
	/// </summary>
	public string getOptionJsStr(XmlNode xn, string sIID, string sIsMatrixCol)
	{
		XmlNodeList xnl = xn.ChildNodes;
		sIID = "," + sIID + "," + sIsMatrixCol + "];\r\n";
        StringBuilder sbString = new StringBuilder();
		for (int i = 0; i < xnl.Count; i++)
		{
            sbString.Append("F.O[" + ((XmlElement)xnl[i]).Attributes[0].Value + "]=['" + xnl[i].InnerText.Replace("\\", "\\\\").Replace("'", "\\'") + "'" + sIID);
		}
        return sbString.ToString();
	}
	/// <summary>
	/// Registers sub-items under F.I with the parent's item type and the parent IID as the last
	/// element.
	/// </summary>
	public string getSubItemJsStr(XmlNode xn, string sParentIID, string sItemType)
	{
		XmlNodeList xnl = xn.ChildNodes;
		sParentIID += "];\r\n";
        StringBuilder sbString = new StringBuilder();
		for (int i = 0; i < xnl.Count; i++)
		{
            sbString.Append("F.I[" + ((XmlElement)xnl[i]).Attributes[0].Value + "]=[" + sItemType + ",'" + xnl[i].InnerText.Replace("\\", "\\\\").Replace("'", "\\'") + "'," + sParentIID);
		}
        return sbString.ToString();
	}
	/// <summary>
	/// 创建资源库的ID号
	/// 0=Item,1=Form,2=ItemCSS,3=FormCSS
	/// </summary>
	/// <param name="UID"></param>
	/// <param name="FID"></param>
	/// <param name="IID"></param>
	/// <param name="iType"></param>
	/// <returns></returns>
	public string createLibID(int UID, int FID, int IID, int iType)
	{
		string sID = "";
		switch (iType)
		{
			case 0:
				sID = "Item_" + UID.ToString() + "_" + FID.ToString() + "_" + IID.ToString();
				break;
			case 1:
				sID = "Form_" + UID.ToString() + "_" + FID.ToString() + "_" + IID.ToString();
				break;
			case 3:
				sID = "FormCSS_" + UID.ToString() + "_" + FID.ToString() + "_" + IID.ToString();
				break;
			case 2:
				sID = "ItemCSS_" + UID.ToString() + "_" + FID.ToString() + "_" + IID.ToString();
				break;
		}
		return sID;
	}
	/// <summary>
	/// 保存资源到库
	/// </summary>
	/// <param name="UID"></param>
	/// <param name="FID"></param>
	/// <param name="IID"></param>
	/// <param name="iType">0=Item,1=Form,2=ItemCSS,3=FormCSS</param>
	/// <param name="isShare">是否共享  0不共享， 1 共享</param>
	/// <param name="sName"></param>
	/// <param name="sResContent"></param>
	/// <param name="isCheckRepeat">是否检查重复 true检查，false不检查 </param>
	public bool saveResToLib(int UID, int FID, int IID, int iType, bool isShare, string sName, string sResContent, bool isCheckRepeat)
	{
		bool isNotRepeat = true;
		string sResID = createLibID(UID, FID, IID, iType);
		// Doubles single quotes so the name can sit inside the literal SQL text of the title
		// checks.
		string sSafeName = (sName ?? "").Replace("'", "''");
		if (isCheckRepeat)
		{
			switch (iType)
			{
				case 0://Item
				case 1://Fomr
					//ID为题目编号，表单编号，类型，
					isNotRepeat = (SqlHelper.GetSingle("SELECT COUNT(1) FROM Lib WHERE UID=" + UID + " AND ResType=" + iType + " AND ID='" + sResID + "'").ToString() == "0") ? true : false;
					break;
				case 2:
					if (IID == 0)//CSS模板
					{
						//ID为用户编号，类型，资源名
						isNotRepeat = (SqlHelper.GetSingle("SELECT COUNT(1) FROM Lib WHERE UID=" + UID + "  AND ResType=" + iType + " AND ResTitle='" + sSafeName + "'").ToString() == "0") ? true : false;
					}
					else //单页CSS
					{
						//ID为题目编号，表单编号，类型，
						isNotRepeat = (SqlHelper.GetSingle("SELECT COUNT(1) FROM Lib WHERE UID=" + UID + " AND ResType=" + iType + " AND ID='" + sResID + "'").ToString() == "0") ? true : false;
					}
					break;
				case 3://FormCSS
					if (FID == 0)//CSS模板
					{
						//ID为用户编号，类型，资源名
						isNotRepeat = (SqlHelper.GetSingle("SELECT COUNT(1) FROM Lib WHERE UID=" + UID + " AND ResType=" + iType + " AND ResTitle='" + sSafeName + "'").ToString() == "0") ? true : false;
					}
					else //单页CSS
					{
						//ID为题目编号，表单编号，类型，
						isNotRepeat = (SqlHelper.GetSingle("SELECT COUNT(1) FROM Lib WHERE UID=" + UID + " AND ResType=" + iType + " AND ID='" + sResID + "'").ToString() == "0") ? true : false;
					}
					break;
			}
		}
		if (isNotRepeat)
		{
			// OleDb binds parameters by position, so this order must match the VALUES list.
			OleDbParameter[] op = new OleDbParameter[]{
				new OleDbParameter("@UID",UID),
					new OleDbParameter("@ID",sResID),	
					new OleDbParameter("@ResType",iType),
				new OleDbParameter("@ResTitle",sName),
				new OleDbParameter("@ResData",sResContent),
				new OleDbParameter("@Share",isShare?1:0)				
			};
			SqlHelper.ExecuteSql("INSERT INTO Lib (UID,ID,ResType,ResTitle,ResData,Share) VALUES(@UID,@ID,@ResType,@ResTitle,@ResData,@Share)", op);
		}
		return isNotRepeat;
	}
}
}
