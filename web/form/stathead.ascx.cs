/// <summary>
/// Builds, on page load, an HTML fragment of script and stylesheet tags chosen by the hosting
/// page's file name, and stores it in PageJs for the markup to emit. Page_Load gets a user id from
/// checkUserLogin(true) and reads FID from the request. It redirects to error.aspx?code=100 when
/// FID can't be parsed or isn't positive, then calls getPageJs. getPageJs writes inline script that
/// sets the page's fid, plus a default file, user, data index or record id for some pages. Every
/// result ends with limit.js followed by the same settings.
/// </summary>
public class Form_StatHead : System.Web.UI.UserControl {
    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return (System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }
    protected System.Web.HttpApplication ApplicationInstance {
        get {
            return this.Context.ApplicationInstance;
        }
    }
    protected void Page_Load(object sender, System.EventArgs e) {
        ZENTERENUnits.ZENTERENUser u = new ZENTERENUnits.ZENTERENUser();
        // UID is passed through unchanged; only datalist.aspx uses it, as D.par.uid.
        int UID = u.checkUserLogin(true);
        int FID = 0;
        try {
            // A missing FID converts to 0, which the positive check below sends to the error page.
            FID = System.Convert.ToInt32(Request["FID"]);
        }
        catch {
            Response.Redirect("error.aspx?code=100");
        }
        if (FID <= 0) {
            Response.Redirect("error.aspx?code=100");
        }
        PageJs = getPageJs(FID, UID);
    }
    public string getPageJs(int FID, int UID) {
        string MyURL = this.Page.Request.Url.AbsolutePath;
        // Takes the segment after the last slash, lowercased, so /Web/Report.aspx becomes
        // report.aspx and matches the case labels.
        string MyPage = MyURL.Substring(MyURL.LastIndexOf("/") + 1).ToLower();
        // A page not listed keeps this bare text, so its result is "report.js" followed by the
        // limit.js block with an empty script.
        string Js = "report.js";
        string PageFid = "";
        #region "分页处理"
        int DefaultFile = 0;
        #endregion
        switch (MyPage) {
            case "report.aspx":
                PageFid = "R.fid=" + FID.ToString() + ";";
                //增加分页显示的代码
                try {
                    // A missing f gives 0 and a non-numeric f is swallowed, so neither adds
                    // DefaultFile; f=3 adds R.DefaultFile=3;.
                    DefaultFile = System.Convert.ToInt32(Request["f"]);
                    if (DefaultFile > 0) {
                        PageFid += "R.DefaultFile=" + DefaultFile.ToString() + ";";
                    }
                } catch { }
                Js = "<script type=\"text/javascript\" src=\"Js/report.js\"></script><script type=\"text/javascript\"> " + PageFid + "</script><link href=\"CSS/report.css\" rel=\"stylesheet\" type=\"text/css\" />"; break;
            case "itemstat.aspx":
                PageFid = "I.fid=" + FID.ToString() + ";";
                Js = "<script type=\"text/javascript\" src=\"Js/itemstat.js\"></script><script type=\"text/javascript\"> " + PageFid + "</script><link href=\"CSS/itemstat.css\" rel=\"stylesheet\" type=\"text/css\" />"; break;
            case "datalist.aspx":
                PageFid = "D.par.fid=" + FID.ToString() + ";D.par.uid=" + UID.ToString() + ";";
                //增加分页显示的代码
                try {
                    DefaultFile = System.Convert.ToInt32(Request["f"]);
                    if (DefaultFile > 0) {
                        PageFid += "D.DefaultFile=" + DefaultFile.ToString() + ";";
                    }
                } catch { }
                Js = "<script type=\"text/javascript\" src=\"Js/data.js\"></script><script type=\"text/javascript\">" + PageFid + "</script><link href=\"CSS/data.css\" rel=\"stylesheet\" type=\"text/css\" />";
                break;
            case "card.aspx":
                PageFid = "$Card.fid=" + FID.ToString() + ";";
                int DataIndex = 0, ID = 0;
                try {
                    DataIndex = System.Convert.ToInt32(Request["i"]);
                } catch { }
                try {
                    ID = System.Convert.ToInt32(Request["ID"]);
                } catch { }
                // With neither i nor ID given, the first data set is chosen, giving
                // $Card.DefaultDataIndex=1;$Card.DefaultID=0;.
                if ((DataIndex == 0) && (ID == 0)) { DataIndex = 1; }//都没指定，则默认第一套数据，ID为第一条数据
                PageFid += "$Card.DefaultDataIndex=" + DataIndex.ToString() + ";$Card.DefaultID=" + ID.ToString() + ";";
                Js = "<script type=\"text/javascript\" src=\"Js/card.js\"></script><script type=\"text/javascript\">" + PageFid + "</script><link href=\"CSS/card.css\" rel=\"stylesheet\" type=\"text/css\" />";
                break;
            case "intersect.aspx":
                PageFid = "Ana.fid=" + FID.ToString() + ";";
                Js = "<script type=\"text/javascript\" src=\"Js/Intersect.js\"></script><script type=\"text/javascript\"> " + PageFid + "</script><link href=\"CSS/Intersect.css\" rel=\"stylesheet\" type=\"text/css\" />"; break;
            case "ranselectanswer.aspx":
                PageFid = "$RA.fid=" + FID.ToString() + ";";
                Js = "<script type=\"text/javascript\" src=\"Js/ranselectanswer.js\"></script><script type=\"text/javascript\"> " + PageFid + "</script><link href=\"CSS/ranselectanswer.css\" rel=\"stylesheet\" type=\"text/css\" />"; break;
        }
        // The same assignments are emitted a second time after limit.js loads; for unlisted pages
        // PageFid is empty.
        Js += "<script type=\"text/javascript\" src=\"Js/limit.js\"></script><script type=\"text/javascript\"> " + PageFid + "</script>";
        return Js;
    }
    /// <summary>
    /// Empty until Page_Load assigns it.
    /// </summary>
    public string PageJs = "";
}
