/*
 * On page load, runs the user login check and the admin check, then passes the string from
 * MyZENTERENSoft.getMySoftInfo to tools.writeXMLStr.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;


public partial class Form_getMySystemInfo : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        ZENTERENUnits.ZENTERENUser myuser = new ZENTERENUnits.ZENTERENUser();
        
        // Both checks run before getMySoftInfo is called, so moving them lower would fetch the
        // info before any check.
        myuser.checkUserLogin(false);
        ZENTERENUnits.tools.checkAdmin();

        ZENTERENUnits.MyZENTERENSoft myZENTEREN = new ZENTERENUnits.MyZENTERENSoft();

        ZENTERENUnits.tools.writeXMLStr(myZENTEREN.getMySoftInfo());
        

    }
}
