/*
 * Returns one page of a form's answer data as XML. It first checks the user's login and a
 * permission limit, both read from session, then reads paging, form id and option parameters from
 * the request. A second limit check runs on the number of rows requested. Each failed check writes
 * a short <R> message instead of data.
 */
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
        string[] limitResult = new string[2];

        // Both checks read session values LimitContent5 and GID5. If either is absent, ToString
        // throws on null.
        limitResult = user.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(),
            "DataList", "Premit", "", Session["GID5"].ToString() == "1", false);
        if (limitResult[0] != "true")
        {
            tools.writeXMLStr("<R>Not Limit</R>");
            return;
        }

        Int32 p_fid = 0;
        Int32 pageSize = 20;
        Int32 pageIndex = 1;
        try{
            // Pages count from 1; a missing "p" converts to 0 and becomes 1.
            pageIndex = Convert.ToInt32(Request["p"]);
            pageIndex = (pageIndex <= 0) ? 1 : pageIndex;
        }
        catch{}

        try{
            // A missing ps converts to 0 and so becomes 1. Only a non-numeric value, which throws
            // here, keeps the default of 20.
            pageSize = Convert.ToInt32(Request["ps"]);
            pageSize = (pageSize <= 0) ? 1 : pageSize;
            pageSize = (pageSize >= 100) ? 100 : pageSize;
        }catch{}

        try{
            p_fid = Convert.ToInt32(Request["fid"]);
        }catch{
            // A non-numeric fid ends the request without writing any response.
            return ;
        }

        // This is the highest row the page reaches, checked against the Num limit. For example,
        // p=3 and ps=20 give 60.
        int rowCount = pageSize * pageIndex;

        limitResult = user.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(),
            "DataList", "Num", rowCount.ToString(), Session["GID5"].ToString() == "1", false);
        if (limitResult[0] != "true")
        {
            tools.writeXMLStr("<R>Exceed Num</R>");
            return;
        }

        string query = "";
        bool search = false;
        bool isMore = false;

        try
        {
            // Search applies only when q is 1. The query then comes URL-decoded from the query
            // cookie, and a bad q leaves search off.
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
        // A missing form is reported only when data exists.
        if (ansData.isHasData_)
        {
            if (ansData.isHasForm_)
            {
                XMLString = ansData.getAnswerDataList(pageSize, pageIndex, isItem, isMore, query);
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
