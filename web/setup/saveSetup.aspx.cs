/*
 * Runs one step of a setup wizard, chosen by the Step request field. Step 1 checks that a database
 * file exists. Step 2 builds an Access (Jet) or SQL Server OLE DB connection string, tests it and
 * saves it as the "Connection" string in web.config. Step 3 reopens the saved connection. Step 4
 * writes the initial administrator and the final appSettings values. Each successful step records
 * its number in the "Setup" app setting, and every reply goes out as one "status|message" string.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.OleDb; 
public class setup_saveSetup : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Hides the base Profile and casts Context.Profile to DefaultProfile, so another profile type
    /// throws InvalidCastException here.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    protected new System.Web.HttpApplication ApplicationInstance
    {
        get { return this.Context.ApplicationInstance; }
    }

    /// <summary>
    /// The Request indexer looks in the query string, form, cookies and server variables, and gives
    /// null for a missing field.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // 检测提交来源
        if (!ZENTERENUnits.tools.checkSubmitSource()) ZENTERENUnits.tools.writeMessage("Error");
        #region 参数数
        string sDBMode = Request["DBMode"];     // Old:旧库  New:新库
        string sIntegrated_Security = Request["Integrated_Security"];     // 是否采用集成数据库 SSPI(本系统)  False Ture
        string sData_Source = Request["Data_Source"];     // 数据库服务器IP
        string sInitial_Catalog = Request["Initial_Catalog"];// 要操作的数据库
        string sUser_ID = Request["User_ID"];// sa
        string sPassword = Request["PassWord"];// 数据库服务器sa密码
        string sUserName = Request["UserName_ZENTEREN"];// 初始管理员用户名
        string sUserPassWord = Request["PassWord_ZENTEREN"];// 新建初始管理员密码
        string sDBFilePath = Request["DBFilePath"];   // Access 文件路径
        string sStep = Request["Step"];// 当前安装步数
        #endregion
        string sConn = "";
        string sPath;

        // Holds the status in slot 0 and the message in slot 1. For example, {"OK","done"} is sent
        // as "OK|done", and a missing or unknown Step sends "|".
        string[] sReturn = {"","" };

        // appSettings is a section of this same webConfig object, so each webConfig.Save() writes
        // both the connection string and the app settings back to the application's web.config.
        System.Configuration.Configuration webConfig = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(System.Web.HttpContext.Current.Request.ApplicationPath);
        System.Configuration.AppSettingsSection appSettings = (System.Configuration.AppSettingsSection)webConfig.GetSection("appSettings");
        switch (sStep)
        {
            case "1":// 检测文件是否存在
                #region 第一步：测试文件是否存在
                // File.Exists gives false for a null or empty path and when access is denied, as
                // well as for a missing file.
                if (File.Exists(sDBFilePath))
                {
                    sReturn[0] = "OK";
                    sReturn[1] = "第一步：数据库文件已经找到";
                }
                else
                {
                    sReturn[0] = "Error";
                    sReturn[1] = "在服务器上找不到这个文件";
                }
                #endregion
                break;
            case "2":// 设置连接字符串
                #region 第二步：数据库连接设置
                // The comparison is case-sensitive, so null, "new" or any other value takes the
                // SQL Server branch.
                if (sDBMode == "New")   // 新建数据库
                {
                    sConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sDBFilePath + ";Jet OLEDB:Database Password=" + sPassword;
                    sReturn = testConn(sConn);
                    if (sReturn[0] == "OK")
                    {
                        try
                        {
                            // Any exception here, including a missing "Connection" entry, gets the
                            // same permissions message. Setup is only set to 2 after the
                            // connection string is saved.
                            webConfig.ConnectionStrings.ConnectionStrings["Connection"].ConnectionString = sConn;
                            webConfig.Save();

                            // 成功！ 写入配置文件
                            sReturn[1] = "第二步：创建了新数据库，并且数据库连接设置完成";
                            appSettings.Settings["Setup"].Value = "2";
                            webConfig.Save();
                        }
                        catch (Exception e1)
                        {
                            sReturn[0] = "No";
                            sReturn[1] = "第二步：确保web用户(一般是everyone)对web.config文件具有可读'写'权限";
                        }
                    }
                }
                else// 使用旧数据库
                {
                    // Unlike the Jet branch, this branch has no try block, so an error while
                    // saving leaves Page_Load as an exception. If testConn fails, its "No" and
                    // exception text are returned unchanged.
                    sConn = "Provider=SQLOLEDB;Data Source=" + sData_Source
                     + ";Initial Catalog=" + sInitial_Catalog
                     + ";Persist Security Info=True;User ID=" + sUser_ID
                    + ";password=" + sPassword
                    + ";Integrated Security=" + sIntegrated_Security;
                    sReturn = testConn(sConn);
                    if (sReturn[0] == "OK")
                    {
                        webConfig.ConnectionStrings.ConnectionStrings["Connection"].ConnectionString = sConn;
                        webConfig.Save();

                        // 成功！ 写入配置文件
                        sReturn[1] = "第二步：数据库连接设置完成";
                        appSettings.Settings["Setup"].Value = "2";
                        webConfig.Save();
                    }
                    
                }
                #endregion
                break;
            case "3":// 测试数据库连接
                #region 第三步：测试数据库连接
                // This reads the connection string through ConfigurationManager rather than
                // webConfig. An Open failure is not caught, so Setup keeps its earlier value.
                OleDbConnection myconnection1 = new OleDbConnection(ConfigurationManager.ConnectionStrings["Connection"].ToString());
                myconnection1.Open();
                myconnection1.Close();
                sReturn[0] = "OK";
                appSettings.Settings["Setup"].Value = "3";
                webConfig.Save();
                #endregion
                break;
            case "4":// 初始化 管理员
                #region 第四步：初始化 管理员
                try
                {
                    // 用户
                    initUser(sUserName, sUserPassWord);
                    sReturn[1] += "第四步：用户初始化完成";
                }
                catch (System.Exception e3)
                {
                    sReturn[0] = "No";
                    sReturn[1] = "第四步：用户初始化错误:" + e3.ToString();
                    // Leaves the switch before any settings are written, but the message is still
                    // formatted and sent below.
                    break;
                }

                // 成功！ 写入配置文件
                sReturn[0] = "OK";
                // 默认资料
                sPath = Server.MapPath("a.htm").Replace('/', '\\');
                // Trims two path segments from the mapped dummy file. For a request in /setup/,
                // C:\site\setup\a.htm becomes C:\site\setup and then C:\site, giving
                // C:\site\limit.config.
                sPath = sPath.Substring(0, sPath.LastIndexOf('\\'));
                sPath = sPath.Substring(0, sPath.LastIndexOf('\\')) + "\\limit.config";
                // The Limit, Setup, Configed and SysSwitch keys must already exist in appSettings,
                // or the indexer returns null and the assignment throws.
                appSettings.Settings["Limit"].Value = sPath;

                // 其它默认配置
                appSettings.Settings["Setup"].Value = "4";
                appSettings.Settings["Configed"].Value = "1";
                appSettings.Settings["SysSwitch"].Value = "1";
                // 正式写入
                webConfig.Save();
                #endregion
                break;
            default:
                break;
        }
        // Multi-line exception text from testConn or initUser becomes one line with HTML breaks,
        // and single quotes become double quotes.
        sReturn[1] = sReturn[1].Replace("\r\n", "<br />");
        sReturn[1] = sReturn[1].Replace("'", "\"");
        ZENTERENUnits.tools.writeMessage(String.Join("|", sReturn));
    }
    #region 测试数据库连接是否成功
    /// <summary>
    /// 测试数库是否成功连接
    /// </summary>
    protected string[] testConn(string connection)
    {
        // Returns {"OK",""} when Open succeeds and {"No", exception text} otherwise. The
        // connection object is created before the try, so only Open and Close failures are caught.
        string[] sReturn = {"","" };
        OleDbConnection myconnection = new OleDbConnection(connection);
        try
        {
            myconnection.Open();
            myconnection.Close();
            sReturn[0] = "OK";
        }
        catch (System.Exception e)
        {
            sReturn[0] = "No";
            sReturn[1] = e.ToString();
        }
        return sReturn;
    }
    /// <summary>
    /// 创建数据库
    /// </summary>
    protected string[] createDB(string sPath, string sDBName, string connection)
    {
        string[] sReturn = { "No", "" };
        return sReturn;
    }
    #endregion
    #region  获得文件内容
    /// <summary>
    /// 根据传进文件名获得文件内容
    /// </summary>
    protected string getTextFileContent(string sFileName)
    {
        ZENTERENUnits.FileOption fo = new ZENTERENUnits.FileOption();
        // Resolves sFileName beside the current page. For example, C:\site\setup\a.htm plus
        // "x.txt" gives C:\site\setup\x.txt.
        string sPath = Server.MapPath("a.htm").Replace('/', '\\');
        sPath = sPath.Substring(0, sPath.LastIndexOf('\\')) + "\\" + sFileName;
        return fo.readFile(sPath);
    }
    #endregion
    #region 初始化用户信息
    /// <summary>
    /// 初始化用户信息
    /// </summary>
    protected void initUser(string sUserName,string sPassWord)
    {
        ZENTERENUnits.ZENTERENUser ZENTERENUser1 = new ZENTERENUnits.ZENTERENUser();
        // The UPDATE has no WHERE clause, so it sets every row of UT. A null user name becomes
        // empty, single quotes are doubled for the SQL literal, and the password column gets
        // whatever tools.MD5 returns.
        ZENTERENUnits.SqlHelper.ExecuteSql("UPDATE UT SET [UserName]='" + (sUserName ?? "").Replace("'", "''")
            + "',[PassWord]='" + ZENTERENUnits.tools.MD5(sPassWord)
            + "'");
    }
    #endregion
}
