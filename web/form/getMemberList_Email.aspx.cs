/*
 * Checks login and admin rights, reads the page number and page size from the request, then writes
 * as XML one page of user names and MIDs from GUTable rows with Status 1.
 */
using System;
using System.Web;
using System.Web.SessionState;

using ZENTERENUnits;

public partial class Form_getMemberList_Email : System.Web.UI.Page,IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {

        /* 初始化操作 begin */

        //实例化用户操作类
        ZENTERENUser user = new ZENTERENUser();

        user.checkUserLogin(false);

        //用户是否有权限查看
        tools.checkAdmin();

        /* 初始化操作 end */

        int geted_page = 1; //第几页
        int pageSize = 10; //每页显示条数

        //获取操作开始

        //检测整数格式
        try
        {
            // A missing p converts to 0 and is raised to 1, while non-numeric text throws and
            // leaves the default 1.
            geted_page = Convert.ToInt32(Request["p"]);

            geted_page = geted_page <= 0 ? 1 : geted_page;
        }
        catch { }

        try
        {
            // As with p, a missing or non-positive ps gives 10, and non-numeric text keeps 10.
            pageSize = Convert.ToInt32(Request["ps"]);

            pageSize = pageSize <= 0 ? 10 : pageSize;
        }
        catch { }

        //获取操作

        //分页对象
        DataPage dp = new DataPage(pageSize, "SELECT COUNT(0) FROM GUTable WHERE Status=1");


        //输出结果:<DataRoot>搜索其中的<data>转换为二维数组或ArrayList类型
        tools.writeXMLStr(dp.getDataXML("SELECT TOP <$TopNum$> * FROM (SELECT TOP <$GetNum$> GUUserName,MID FROM GUTable WHERE Status=1 ORDER BY MID DESC) T ORDER BY MID", geted_page));
    }
}
