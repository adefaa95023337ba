/*
 * Serves form statistics as XML: it takes the logged-in user, checks a permission chosen by the t
 * parameter, reads the form id from fid, and, when q is 1, reads a query and a filter from
 * cookies. A FormStatistics object built for that form and user then yields the full statistics,
 * statistics narrowed by the cookie filter or query, or a short R element saying why none were
 * produced.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Form_getstat : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        //page.aspx?t=itemstat&fid=1&q=0
        ZENTERENUnits.ZENTERENUser user = new ZENTERENUnits.ZENTERENUser();
        int userID = user.checkUserLogin(true);
        string t = Request["t"];
        if (string.IsNullOrEmpty(t))
        {
            t = "";
        }
        // Only the first element of the checkLimit result is tested, and only the string "true"
        // counts as permitted.
        string[] re = new string[2];
        switch (t)
        {
            case "report":
                // Session values LimitContent5 and GID5 are read with ToString, so both must be
                // set before this call; GID5 equal to "1" is passed as a flag.
                re = user.checkLimit(ZENTERENUnits.ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "Report", "Premit", "", (Session["GID5"].ToString() == "1"), false);
                if (re[0] != "true")
                {
                    ZENTERENUnits.tools.writeXMLStr("<R>Not Limit</R>");
                }
                break;
            case "itemstat":
                re = user.checkLimit(ZENTERENUnits.ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "SingleItemAna", "Premit", "", (Session["GID5"].ToString() == "1"), false);
                if (re[0] != "true")
                {
                    ZENTERENUnits.tools.writeXMLStr("<R>Not Limit</R>");
                }
                break;
            // Any other t, including a missing one turned into "" above, writes Not Source.
            default:
                ZENTERENUnits.tools.writeXMLStr("<R>Not Source</R>");
                break;

        }

        int fid = 0;
        string md = "";
        bool hasq = false;
        string q = "";
        try
        {
            // A missing or non-numeric fid is swallowed and leaves fid at 0.
            fid = Convert.ToInt32(Request["fid"]);
        }
        catch
        { }
        try
        {
            // Only q=1 loads the cookie query and filter. A missing, non-numeric or other value
            // leaves hasq false, so all answers are counted.
            if (Convert.ToInt32(Request["q"]) == 1)
            {
                q = HttpUtility.UrlDecode(ZENTERENUnits.tools.readCookies("query"));
                md = ZENTERENUnits.tools.readCookies("filter");
                hasq = true;
            }
        }
        catch
        { }
        // A userID of 0 is passed as -1.
        ZENTERENUnits.FormStatistics stat = new ZENTERENUnits.FormStatistics(fid, userID == 0 ? -1 : userID, 0, true);
        string re_str = "";
        if (stat.isStatSuccess_)
        {
            if (stat.isHasForm_)
            {
                if (hasq)
                {
                    // A filter exactly 32 characters long is passed to getStat_Filter_MD5; any
                    // other length, including an empty cookie, falls back to the decoded query
                    // text.
                    if (md.Length == 32)
                    {
                        re_str = stat.getStat_Filter_MD5(md).OuterXml;
                        // This check runs after the statistics are computed, so re_str is already
                        // filled whatever it returns.
                        if (!ZENTERENUnits.ZENTERENApp.checkSoftLimit("Filter"))
                        {
                            ZENTERENUnits.tools.writeXMLStr("Not Soft");
                        }
                    }
                    else
                    {
                        re_str = stat.getStat_Filter(q).OuterXml;
                    }
                }
                else
                {
                    re_str = stat.getStat().OuterXml;
                }
            }
            else
            {
                re_str = "<R>Not Data</R>";
            }
        }
        else
        {
            re_str = "<R>Not Stat</R>";
        }
        // Every branch above sets re_str, so one XML string is written here.
        ZENTERENUnits.tools.writeXMLStr(re_str);
    }
}
