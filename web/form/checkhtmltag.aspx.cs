/*
 * Tests a fixed HTML snippet against a case-insensitive pattern for listed tag names when the page
 * loads, then writes the result to the response.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;

public class Form_checkhtmltag : System.Web.UI.Page
{
    protected HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        string htmlStr = "<img alert('aa') />";
        Regex reg = new Regex("<((applet)|(body)|(embed)|(frame)|(script)|(frameset)|(html)|(iframe)|(img)|(style)|(layer)|(link)|(ilayer)|(meta)|(object)).*>", RegexOptions.IgnoreCase);

        // The sample starts with "<img" and ends with ">", so this writes "True".
        Response.Write(reg.IsMatch(htmlStr).ToString());
    }
}
