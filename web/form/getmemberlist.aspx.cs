/*
 * Returns one page of the member list as XML after a login and admin check. Paging and filter
 * values come from the query string, and malformed numbers keep their defaults. The filters build
 * one WHERE condition that both the count query and the page query use.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Form_getMemberList : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        //检查登录和权限 
        ZENTERENUnits.ZENTERENUser user = new ZENTERENUnits.ZENTERENUser();
        user.checkUserLogin(true);
        ZENTERENUnits.tools.checkAdmin();
        //设置初始值
        int iGetPage = 1;                                        //当前页码
        int iPageSize = 10;                                      //每页显示记录数
        int iStatus = -1; //=0未审核；=1正常；-1全部；=-2被拉拔黑            //状态
        int iDepID = 0;          //部门ID                          
        string sGU = "";         //GU名
        // An always-true base lets each filter start with AND.
        string sCondition = " 0=0 ";
        //获取页面列表
        try
        {
            iGetPage = Convert.ToInt32(Request["p"]);
            // Zero or negative pages become 1, and a non-numeric value throws and leaves 1.
            iGetPage = (iGetPage <= 0 ? 1 : iGetPage);
        }
        catch { } //结束try拆分

        try
        {
            iPageSize = Convert.ToInt32(Request["ps"]);
            iPageSize = (iPageSize <= 0 ? 10 : iPageSize);
        }
        catch { } //结束try拆分
        try { iStatus = Convert.ToInt32(Request["Status"]); }
        catch { } //结束try拆分
        try { iDepID = Convert.ToInt32(Request["DID"]); }
        catch { } //结束try拆分
        sGU = Request["GU"];


        //编辑查询条件
        if (!string.IsNullOrEmpty(sGU))
        {
            // Single quotes are doubled so the name stays inside the SQL string literal.
            sCondition += " AND GUUserName LIKE '%" + sGU.Replace("'", "''") + "%' ";
        }
        if (iDepID >= 1)
        {
            sCondition += " AND Dep=" + iDepID.ToString() + " ";
        }
        // A status of -1 or lower adds no filter, so every status is listed.
        if (iStatus >= 0)
        {
            sCondition += " AND Status=" + iStatus.ToString();

        } //结束if(条件$2-状态)
        // The count query uses the same condition, so the paging matches the listed rows.
        ZENTERENUnits.DataPage dpBook = new ZENTERENUnits.DataPage(iPageSize,
            "SELECT COUNT(0) FROM GUTable WHERE  " + sCondition);

        //返回XML字符串并写入
        ZENTERENUnits.tools.writeXMLStr(dpBook.getDataXML("SELECT TOP <$TopNum$> * " +
            "FROM (SELECT TOP <$GetNum$> MID,GUUserName,Point,Name,Status,RegDate,DepName  " +
            "FROM GUTable G LEFT OUTER JOIN Dep D ON G.Dep=D.DID WHERE " + sCondition + "  " +
            "ORDER BY MID  DESC) T ORDER BY MID"
            , iGetPage));
    } //结束Page_Load
} // 结束 Form_getMemberList
