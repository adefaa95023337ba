/*
 * Builds a preview page for one saved form belonging to the logged-in user, selected by the fid
 * query value. The form's name and XML are loaded by user and form id. The XML's body markup and
 * CSS are then merged into an HTML template chosen by the form's TempPage attribute, after that
 * name passes IsTemplateRelativePath. The page is finished by adding stylesheets, scripts and the
 * title, and is handed to tools.writeMessage.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;
using System.DirectoryServices;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class Form_PreviewForm : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    
    protected global::System.Web.Profile.DefaultProfile Profile {
        get {
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected global::System.Web.HttpApplication ApplicationInstance {
        get {
            return this.Context.ApplicationInstance;
        }
    }
    
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing fid converts to 0 and is rejected below; a non-numeric value makes
        // Convert.ToInt32 throw FormatException.
        int fid = Convert.ToInt32(Request.QueryString["fid"]);

        ZENTERENUnits.ZENTERENUser user = new ZENTERENUnits.ZENTERENUser();
        int uid = user.checkUserLogin(true);

        string filePath = "050.htm.htm";

        ZENTERENUnits.FileOption fileO = new ZENTERENUnits.FileOption();
        if (fid <= 0)
        {
            Response.Write("Error:问卷中没有任何内容");
            return;
        }
        // Element 0 of the result is used as the form name for the page title and element 1 as the
        // form XML.
        ArrayList arrlist = ZENTERENUnits.SqlHelper.QueryData("SELECT TOP 1 FormName,FormXML FROM Form WHERE UID=" + uid + " AND FID=" + fid);

        ZENTERENUnits.ZENTERENFormXML formXml = new ZENTERENUnits.ZENTERENFormXML(arrlist[1].ToString());

        if (formXml.xmlDoc_.SelectNodes("F/P/I").Count <= 0)
        {
            ZENTERENUnits.tools.writeMessage("问卷中没有题目");
        }
        String[] formBody = formXml.createFormBodyXML(arrlist[1].ToString(), true);

        string odyStr = formBody[0];
        string odyEnd = "</form>";
        string odyStart = "<input type=\"hidden\" name=\"AT\"  value=\"";

        DateTime dt = DateTime.Now;
        // Every closing form tag, matched in any letter case, gains a hidden AT field holding the
        // current time in the server culture's format.
        string newOdyStr = Regex.Replace(odyStr, odyEnd, odyStart + dt.ToString() + "\"  /></form>", RegexOptions.IgnoreCase);


        // Only the first TempPage value is used as the template name.
        filePath = formXml.getFormAttribute("TempPage")[0];
        if (!IsTemplateRelativePath(filePath))
        {
            Response.Write("Error:模板不存在");
            return;
        }
        string scriptLabel;
        scriptLabel = "<script type=\"text/javascript\" src=\"Js/public.js\"></script>" +
            "<script type=\"text/javascript\" src=\"Js/ui.js\"></script>" +
            "<script type=\"text/javascript\" src=\"Js/form.js\"></script>" +
            "<script type=\"text/javascript\" >" + formXml.xmlToJs(formXml.xmlDoc_) + "</script>";

        string pageHtml;
        // The template is read and passed to updateTempLatePath together with a base URL, derived
        // from the request URL, that ends in /template/.
        pageHtml = fileO.updateTempLatePath(fileO.readFile(fileO.getTempLatePath(filePath)), fileO.getZENTERENPath(Request.Url.ToString(), 1) + "/template/");
        pageHtml = Regex.Replace(pageHtml, "<title>([^<]*)</title>", "<title>" + arrlist[0].ToString() + "</title>",RegexOptions.IgnoreCase);
        
        // Because '.' stops at a newline, $1 holds only the rest of the head line: stylesheets go
        // right after <head>, scripts and form CSS after that line, and the placeholder marker
        // then becomes the form body.
        pageHtml = "<!DOCTYPE html PUBLIC \" -//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" + 
            Regex.Replace(pageHtml, "<head>(.+)",
            "<head><link href=\"CSS/form.css\" rel=\"stylesheet\" type=\"text/css\" /><link href=\"CSS/default.css\" rel=\"stylesheet\" type=\"text/css\" />$1" +
                scriptLabel + "<style type='text/css'>" + formBody[1] + "</style>")
                .Replace("这里是表单代码", newOdyStr);

        ZENTERENUnits.tools.writeMessage(pageHtml);
    }

    /// <summary>
    /// Empty names pass; invalid path characters, a colon, a rooted path or a trimmed '..' segment
    /// fail, so 'a/../b' splits into a, .., b and is rejected while 'blue/index.htm' passes.
    /// </summary>
    private static bool IsTemplateRelativePath(string name)
    {
        if (string.IsNullOrEmpty(name))
            return true;
        if (name.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || name.IndexOf(':') >= 0 || Path.IsPathRooted(name))
            return false;
        foreach (string segment in name.Split('/', '\\'))
        {
            if (segment.Trim() == "..")
                return false;
        }
        return true;
    }
}
