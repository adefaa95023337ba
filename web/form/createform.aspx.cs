/*
 * Publishes a saved form as a live page for the logged-in user. It loads the user's form record,
 * checks the form's features against the soft limits, wraps the posted HTML in an .aspx template,
 * and writes matching .aspx, .cs and .js files into the user's folder. On the first publish it
 * also creates the answer table and sets the record's EditStatus to 2. The reply is "ok|" plus the
 * page URL, or an error text.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using ZENTERENUnits;

public partial class Form_createform : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!tools.checkSubmitSource())
        {
            tools.writeMessage("Error");
        }

        ZENTERENUser newZENTERENUser = new ZENTERENUser();

        int UID = newZENTERENUser.checkUserLogin(true);
        // A missing FID field converts to 0 and is caught by the check below; a non-numeric value
        // makes Convert throw instead.
        int FID = Convert.ToInt32(Request.Form["FID"]);
        String sXMLData = Request.Form["XMLData"];

        if (FID <= 0)
        {
            tools.writeXMLStr("post data error");
            return;
        }
        // UID and FID are ints, so only digits enter the SQL. The record's values are read by
        // position in SELECT order: [0] EditStatus, [1] FormXML, [2] FormName.
        ArrayList hsRecord = SqlHelper.QueryData("SELECT TOP 1 EditStatus,FormXML,FormName FROM Form WHERE UID=" + UID + " AND FID=" + FID);
        if (hsRecord.Count > 0)
        {
            FileOption newFileOption = new FileOption();
            ZENTERENFormXML newZENTERENFormXML = new ZENTERENFormXML(hsRecord[1].ToString());
            if (!checkSoftLimit_Form(newZENTERENFormXML.xmlDoc_))
            {
                tools.writeXMLStr("Not Authorize");
            }
            // The OID attribute is read from the document's last child node; its length plus one
            // is passed to createSQL later.
            string sOID = ((XmlElement)newZENTERENFormXML.xmlDoc_.LastChild).GetAttribute("OID");
            string minJSVer = newZENTERENFormXML.xmlToJs(newZENTERENFormXML.xmlDoc_);

            string sPhysicsPath;
            string sAccessPath;

            // The page inherits Form_f from the shared f.cs and loads f{FID}.js. The form name is
            // HTML-encoded for the title. Server markup is stripped from the posted HTML, then a
            // hidden AT input holding dStartTime goes before every closing form tag, matched
            // case-insensitively.
            sXMLData = @"<%@ Page Language=""C#"" AutoEventWireup=""true"" CodeFile=""../../f.cs"" Inherits=""Form_f"" %><!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd""><html xmlns=""http://www.w3.org/1999/xhtml""><head><script type=""text/javascript"" src=""../../Js/public.js""></script><script type=""text/javascript"" src=""../../Js/ui.js""></script><script type=""text/javascript"" src=""../../Js/form.js""></script><script type=""text/javascript"" src=""f" + FID + @".js""></script><script type=""text/javascript"" ><%=sClientJs%></script><title>" + HttpUtility.HtmlEncode(hsRecord[2].ToString()) + "--" + tools.getWebConfigKeyContent("WebPageTitle") + @"--Powered by surveyhub.example</title></head><body>" + Regex.Replace(removeServerMarkup(sXMLData), "</form>", "<input type=\"hidden\" name=\"AT\"  value=\"<%=dStartTime%>\"  /></form>", RegexOptions.IgnoreCase) + @"<asp:Label ID=""FID"" runat=""server"" value=""" + FID + @""" Visible=""False"">" + FID + @"</asp:Label></body></html>";



            sXMLData = newFileOption.goodHTML(sXMLData);

            sPhysicsPath = newFileOption.getUserServerPath("a.htm", 1, UID) + "\\";
            sAccessPath = newFileOption.getZENTERENPath(Request.Url.ToString(), 1) + "/ud/u" + UID + "/f" + FID + ".aspx";
            // All three files are named f plus the FID, so publishing again uses the same file
            // names.
            newFileOption.createFile(sPhysicsPath + "f" + FID + ".aspx", sXMLData);
            newFileOption.createFile(sPhysicsPath + "f" + FID + ".cs", newZENTERENFormXML.converFormXMLToMinFormXML(newZENTERENFormXML.xmlDoc_.OuterXml).OuterXml);
            newFileOption.createFile(sPhysicsPath + "f" + FID + ".js", minJSVer);

            // The table is built only while EditStatus is not 2. The UPDATE runs after the CREATE,
            // so if the CREATE throws, the status stays as it was and the next publish tries
            // again.
            if (hsRecord[0].ToString() != "2")
            {
                try
                {
                    // The answer table is named Z plus the FID, for example Z42, with columns
                    // built from the F/P/I items.
                    SqlHelper.ExecuteSql(newFileOption.createSQL(newZENTERENFormXML.xmlDoc_.SelectNodes("F/P/I"), "Z" + FID, sOID.Length + 1).ToString());
                    SqlHelper.ExecuteSql("UPDATE Form SET EditStatus=2 WHERE UID=" + UID + " AND FID=" + FID);
                }
                catch (Exception SQLErr)
                {
                    tools.writeMessage("create table error<hr>" + SQLErr.ToString());
                }
            }
            Response.Write("ok|" + sAccessPath);
        }
        else
        {
            Response.Write("not record");
        }
        Response.End();
    }
    /// <summary>
    /// ASP.NET would run code blocks, server controls and server-side includes when it compiles the
    /// written .aspx. For example, "&lt;% x %&gt;" becomes "&amp;lt;% x %&gt;", runat="server"
    /// becomes data-runat="server", and "&lt;!--#include" becomes "&lt;!-- include". Null or empty
    /// input is returned as it is.
    /// </summary>
    private static string removeServerMarkup(string sHtml)
    {
        if (string.IsNullOrEmpty(sHtml))
        {
            return sHtml;
        }
        sHtml = sHtml.Replace("<%", "&lt;%");
        sHtml = Regex.Replace(sHtml, @"\brunat\s*=", "data-runat=", RegexOptions.IgnoreCase);
        sHtml = Regex.Replace(sHtml, @"<!--\s*#", "<!-- ", RegexOptions.IgnoreCase);
        return sHtml;
    }
    /// <summary>
    /// Gathers the style blocks, then the self-closing link tags, then the script blocks, grouped
    /// by kind rather than in document order. Without Singleline, the greedy .* does not cross
    /// newlines but can merge several blocks that sit on one line. Only the script pattern ignores
    /// case.
    /// </summary>
    protected string getHTMLTag(string sInput)
    {
        StringBuilder sbTags = new StringBuilder();

        Regex rgstyle = new Regex(@"<style(?( {1,})[^>]+|)>(.*)</style(?( {1,})[^>]+|)>");
        Regex rglink = new Regex(@"<link [^>]+/>");
        Regex rgscript = new Regex(@"<script(?( {1,})[^>]+|)>.*</script(?( {1,})[^>]+|)>", RegexOptions.IgnoreCase);

        int i = 0;

        MatchCollection mc;
        mc = rgstyle.Matches(sInput);
        for (i = 0; i < mc.Count; i++)
        {
            sbTags.Append(mc[i].Value);
        }

        mc = rglink.Matches(sInput);
        for (i = 0; i < mc.Count; i++)
        {
            sbTags.Append(mc[i].Value);
        }
        mc = rgscript.Matches(sInput);
        for (i = 0; i < mc.Count; i++)
        {
            sbTags.Append(mc[i].Value);
        }

        return sbTags.ToString();
    }
    /// <summary>
    /// Returns false as soon as a licensed item type or a non-empty extension section is found
    /// whose feature fails the soft-limit check. Each F/Expand child must exist, because a null
    /// node would throw.
    /// </summary>
    protected bool checkSoftLimit_Form(XmlDocument xml)
    {
        XmlNodeList QList = xml.SelectNodes("F/P/I");
        for (int i = 0; i < QList.Count; i++)
        {
            XmlElement QNode = (XmlElement)QList[i];
            // The commas bound each code. IT="17" gives ",IT17,", which is in the list and so is
            // checked. IT="1" gives ",IT1,", which does not match inside ",IT15,".
            if (",IT15,IT17,IT20,IT22,IT23,IT18,IT21,IT24,".IndexOf(",IT" + QNode.GetAttribute("IT") + ",") >= 0 && !ZENTERENApp.checkSoftLimit("IT" + QNode.GetAttribute("IT")))
            {
                return false;
            }
        }

        if (xml.SelectSingleNode("F/Expand/Logic").InnerXml != "" && !ZENTERENApp.checkSoftLimit("PageLogic")) { return false; }
        if (xml.SelectSingleNode("F/Expand/ItemLogic").InnerXml != "" && !ZENTERENApp.checkSoftLimit("ItemLogic")) { return false; }
        if (xml.SelectSingleNode("F/Expand/DropDownBox").InnerXml != "" && !ZENTERENApp.checkSoftLimit("DropToDrop")) { return false; }
        if (xml.SelectSingleNode("F/Expand/ProgressiveAsk").InnerXml != "" && !ZENTERENApp.checkSoftLimit("PSK")) { return false; }
        if (xml.SelectSingleNode("F/Expand/AnswerAndPoint").InnerXml != "" && !ZENTERENApp.checkSoftLimit("TestPager")) { return false; }
        if (xml.SelectSingleNode("F/Expand/Rating").InnerXml != "" && !ZENTERENApp.checkSoftLimit("Rating")) { return false; }
        if (xml.SelectSingleNode("F/Expand/AssignAnswer").InnerXml != "" && !ZENTERENApp.checkSoftLimit("AssAns")) { return false; }

        return true;
    }
}
