/*
 * Renders one stored form as a full HTML page for the logged-in user. The fid query value and the
 * user id from checkUserLogin select a Form row, and ZENTERENFormXML turns its XML into form
 * markup and CSS. FileOption loads the template named by the form's TempPage attribute and
 * rewrites its paths. Stylesheets are then spliced in before </body>, the form markup replaces the
 * template's placeholder text, and tools.writeMessage sends the page.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZENTERENUnits;

public partial class Form_getformhtml : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing fid converts to 0 and is caught below; a non-numeric value throws here.
        int fid=Convert.ToInt32 (Request .QueryString ["fid"]);

        ZENTERENUser mu = new ZENTERENUser();
        int UID = mu.checkUserLogin(true);

        FileOption fo = new FileOption();
        ZENTERENFormXML fx = new ZENTERENFormXML(); ;


        if (fid == 0)
        {
            Response.Write("error");
            return;
        }
        System.Collections.ArrayList formRow = SqlHelper.QueryData("SELECT TOP 1 FormName,FormXML FROM Form WHERE UID="+UID+" AND FID="+fid);
        string myurl = Request.Url.AbsoluteUri;
        myurl = myurl.Substring(0, myurl.LastIndexOf('/'));
        /**Form Xml Solve**/
        string[] aFormBody = fx.createFormBodyXML(formRow[1].ToString(),false);

        string strForm = aFormBody[0];

        aFormBody[1] = "<style type='text/css'>" + aFormBody[1] + "</style>";//formPage css
        // Read from the same fx instance after createFormBodyXML has processed this form's XML.
        string temppath=fx.getFormAttribute("TempPage")[0];
        // Forces elements with class FormPage to be shown.
        string SubMitManner="<style type=\"text/css\">.FormPage{display:block;}</style>";

        string pageSource = fo.readFile(fo.getTempLatePath(temppath));
        pageSource = fo.updateTempLatePath(pageSource, fo.getZENTERENPath(Request.Url.ToString(), 1) + "/template/");

        // Only an exact lowercase "</body>" is matched, and every occurrence gets the links and
        // styles.
        string styledPage =
            pageSource.Replace("</body>", "<link  rel=\"stylesheet\" type=\"text/css\"  href=\"" + myurl + "/CSS/form.css\" />"
                + "<link rel=\"stylesheet\" type=\"text/css\"  href=\"" + myurl + "/CSS/default.css\" />"
                + aFormBody[1] + SubMitManner + "</body>");
        string newPage = "<!DOCTYPE html PUBLIC \" -//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" + styledPage.Replace("这里是表单代码", strForm);
        tools.writeMessage(newPage);
    }

    /// <summary>
    /// Hides the base member, returning the context's profile cast to DefaultProfile.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }

    protected new System.Web.HttpApplication ApplicationInstance
    {
        get
        {
            return ((System.Web.HttpApplication)(this.Context.ApplicationInstance));
        }
    }
}
