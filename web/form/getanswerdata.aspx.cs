using System;
using ZENTERENUnits;

public class Form_getAnswerData : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
  
    #region InitializeGenerated
    protected new System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected System.Web.HttpApplication ApplicationInstance {
        get {
            return this.Context.ApplicationInstance;
        }
    }
    #endregion
    
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUser user = new ZENTERENUser();
        int uid = user.checkUserLogin(true);
        string[] isLimit = new string[2];

        // The permission check runs before any parameter is read, so a refused visitor gets only
        // "Not Limit".
        isLimit = user.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(),
            "DataList", "Premit", "", Session["GID5"].ToString() == "1", false);
        if (isLimit[0] != "true")
        {
            tools.writeXMLStr("<R>Not Limit</R>");
            return;
        }

        Int32 p_fid = 0;
        Int32 page = 20;
        Int32 pages = 1;
        try{
            // Pages count from 1; a missing "p" converts to 0 and becomes 1.
            pages = Convert.ToInt32(Request["p"]);
            pages = (pages <= 0) ? 1 : pages;
        }
        catch{}

        try{
            page = Convert.ToInt32(Request["ps"]);
            // Page size is clamped to 1..100; a missing "ps" converts to 0 and becomes 1, not the
            // default 20.
            page = (page <= 0) ? 1 : page;
            page = (page >= 100) ? 100 : page;
        }catch{}

        try{
            // A non-numeric fid ends the request with no XML written; a missing one becomes 0.
            p_fid = Convert.ToInt32(Request["fid"]);
        }catch{
            return ;
        }

        // Rows requested are page size times page number, e.g. ps=20 and p=3 ask for 60, which is
        // checked against the "Num" limit.
        int sNum = page * pages;

        isLimit = user.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(),
            "DataList", "Num", sNum.ToString(), Session["GID5"].ToString() == "1", false);
        if (isLimit[0] != "true")
        {
            tools.writeXMLStr("<R>Exceed Num</R>");
            return;
        }

        string query = "";
        bool search = false;
        bool isMore = false;

        try
        {
            search = (Convert.ToInt32(Request["q"]) == 1);
            if(search)
                query = System.Web.HttpUtility.UrlDecode(tools.readCookies("query"));
        }
        catch
        {
        }

        bool isItem = (Request["i"] == "1");
        isMore = (Request["m"] == "1");

        AnswerData ansData = new AnswerData(p_fid, uid); 

        string XMLString = "";
        // Data presence is tested first, so "Not Data" takes precedence over "Not Form".
        if (ansData.isHasData_)
        {
            if (ansData.isHasForm_)
            {
                XMLString = ansData.getAnswerDataList(page, pages, isItem, isMore, query);
            }
            else
            {
                XMLString = "<R>Not Form</R>";
            }
        }
        else
        {
            XMLString = "<R>Not Data</R>";
        }

        tools.writeXMLStr(XMLString);
    }
}
