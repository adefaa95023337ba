/*
 * After checking the user's login, saves posted files whose extensions are in a fixed list under a
 * folder named for the user's id, then lists the saved paths on the page.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class Form_upload : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlGenericControl UploadResult;
    protected System.Web.UI.HtmlControls.HtmlGenericControl Message;

    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUnits.ZENTERENUser us = new ZENTERENUnits.ZENTERENUser();
        int uid = us.checkUserLogin(true);
        // Cleared on every load, so "ok" only appears after a submit.
        Message.InnerHtml = "";
        // Checks if the upload form was submitted
        if (!String.IsNullOrEmpty(Request.Form["SubmitBt"]))
        {
            ZENTERENUnits.FileOption fo = new ZENTERENUnits.FileOption(".bmp.jpg.gif.jpeg.png.tif.doc.txt.docx.rar.zip.swf.rmvb.avi.mp3.mp4.xls.ppt.mpeg.mpg.wma.wmv.xml.pdf.exe", "white");
            // Upload the files to the server
            System.Collections.ArrayList uploadedPaths = fo.uploadMultiFileToDisk(fo.getServerPath("") + "\\ud\\u" + uid + "\\clientres\\");
            // Display a list of files just uploaded
            string UploadResultText = "";
            foreach (string fPath in uploadedPaths)
            {
                // Paths are HTML-encoded so they show as text, not markup.
                UploadResultText += HttpUtility.HtmlEncode(fPath) + "<br />";
            }
            UploadResult.InnerHtml = UploadResultText;
            Message.InnerHtml = "ok";
        }
    }

}
