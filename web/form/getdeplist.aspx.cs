/*
 * Each page load resets the session's current department to the root, runs the login and admin
 * checks, then passes the department XML from depManage to tools.writeXMLStr.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZENTERENUnits;

public partial class Form_getdeplist : System.Web.UI.Page
{
   protected void Page_Load(object sender, EventArgs e)
   {
       depManage dm1 = new depManage();
        // This is set on every load, before the login and admin checks run.
        Session["curdep"] = depManage.depRootID;
        Session["curdepname"] = depManage.depRootName;
        ZENTERENUser opUser = new ZENTERENUser();
        opUser.checkUserLogin();

        //判断是否为system管理员

        tools.checkAdmin();
        // Runs only after both checks return normally.
        tools.writeXMLStr(dm1.getDepXML());
     }


}
