/*
 * Reads a form ID from the request, works out which page hosts the control from the last URL
 * segment, and builds the script and stylesheet markup that page needs into PageJs. Page_Load must
 * run before PageJs is read. On cformlist.aspx the control stops after parsing, so PageJs stays
 * empty and a missing FID is allowed.
 */
using System;
using System.Web;
using System.Web.UI;

public class Form_CTop : System.Web.UI.UserControl
{
    /// <summary>
    /// Form ID from the FID query or form value; 0 until Page_Load parses it.
    /// </summary>
    public int FID = 0;
    public string PageJs = "";

    protected void Page_Load(object sender, EventArgs e)
    {

        try 
        {
            // A missing FID converts to 0 and is caught by the FID check below; a non-numeric one
            // throws and redirects.
            FID = Convert.ToInt32(Request["FID"]);
        }
        catch
        {
            Response.Redirect("error.aspx?code=100");
        }

        string path = this.Page.Request.Url.AbsolutePath;
        // Takes the text after the last slash, lowercased, so "/web/Form/CCard.aspx" gives
        // "ccard.aspx" for the switch below.
        string sPageFileName = path.Substring(path.LastIndexOf("/") + 1).ToLower();
        

        if (sPageFileName == "cformlist.aspx")
            return;
        if (FID <= 0)
            Response.Redirect("error.aspx?code=100");

        PageJs = getPageJs(FID, sPageFileName);
    }


    //根据 FID 和 页面文件名 生成页面JS
    public string getPageJs(int FID, string sPageFileName)
    {
        // Page names not in the switch return this initial value unchanged.
        string strJs = "report.js";

        string PageScript = "";

        int iDefaultFile = 0;
        switch (sPageFileName)
        {
            case "creport.aspx":
                PageScript = "R.fid=" + FID.ToString() + ";";
                try
                {
                    // Optional; a missing or invalid value leaves no DefaultFile, and so does zero
                    // or a negative number.
                    iDefaultFile = Convert.ToInt32(Request["f"]);
                    if (iDefaultFile > 0)
                        PageScript = PageScript + "R.DefaultFile=" + iDefaultFile.ToString() + ";";
                }
                catch
                {
                }

                strJs = "<script type=\"text/javascript\" src=\"Js/creport.js\"></script><script type=\"text/javascript\"> " + PageScript + "</script><link href=\"CSS/report.css\" rel=\"stylesheet\" type=\"text/css\" />";
                break;

            case "citemstat.aspx":
                PageScript = "I.fid=" + FID.ToString() + ";";
                strJs = "<script type=\"text/javascript\" src=\"Js/citemstat.js\"></script><script type=\"text/javascript\"> " + PageScript + "</script><link href=\"CSS/itemstat.css\" rel=\"stylesheet\" type=\"text/css\" />";
                break;

            case "crating.aspx":
                strJs = "";
                break;

            case "ccard.aspx":
                PageScript = "$Card.fid=" + FID.ToString() + ";";
                int iDataIndex = 0;
                int ID = 0;

                try
                {
                    iDataIndex = Convert.ToInt32(Request["i"]);
                }
                catch
                { 
                }

                try
                {
                    ID = Convert.ToInt32(Request["ID"]);
                }
                catch
                { 
                }

                // With neither an index nor an ID, the card opens at index 1. For example,
                // ccard.aspx?FID=5 yields
                // "$Card.fid=5;$Card.DefaultDataIndex=1;$Card.DefaultID=0;".
                if (iDataIndex == 0 && ID == 0)
                    iDataIndex = 1;

                PageScript = PageScript + "$Card.DefaultDataIndex=" + iDataIndex.ToString() + ";$Card.DefaultID=" + ID.ToString() + ";";
                strJs = "<script type=\"text/javascript\" src=\"Js/ccard.js\"></script><script type=\"text/javascript\">" + PageScript + "</script><link href=\"CSS/card.css\" rel=\"stylesheet\" type=\"text/css\" />";
                break;

        }

        return strJs;
    }


}
