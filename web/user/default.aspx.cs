/*
 * Signs in Windows-authenticated domain users automatically when the page loads. Page_Load first
 * sends unconfigured sites to setup, then decides from the "UseAD" key whether domain mode
 * applies; either failed soft-limit check turns it off. In modes "1" or "3", doDomain checks the
 * caller's identity, the server's host name and a directory lookup, then logs in with the stored
 * password, registering the user first when needed. The status string it returns picks a redirect
 * to the main form or a written message.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web;
using System.Web.SessionState;
using System.Data.SqlClient;
using System.DirectoryServices;
using ZENTERENUnits;

public partial class User_Default : System.Web.UI.Page, IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (ZENTERENUnits.tools.getWebConfigKeyContent("Configed") != "1")
        {
            Response.Redirect("../setup/default.aspx");
        }

        string sUseAD = ZENTERENUnits.tools.getWebConfigKeyContent("UseAD");
        if (!ZENTERENUnits.ZENTERENApp.checkSoftLimit("BindSystem") || !ZENTERENUnits.ZENTERENApp.checkSoftLimit("Domain"))
        {
            sUseAD = "0";
        }

        if (sUseAD == "1" || sUseAD == "3")
        {
            string sDomain = ZENTERENUnits.tools.getWebConfigKeyContent("Domain");
            string sRes = doDomain(sDomain);

            // Only "Login Success" redirects. Every other status is written out as a message, and
            // strings not matched here, such as exception text, get an "Error:" prefix.
            switch (sRes)
            {
                case "Login Success":
                    Response.Redirect("../form/main.aspx");
                    break;

                case "Not Logon":
                    {
                        ZENTERENUnits.tools.writeMessage("没有登录到域，请关闭浏览器再次打开并登录到域");
                        break;
                    }
                case "Not User":
                    {
                        ZENTERENUnits.tools.writeMessage("在域中未找到用户,请确认安装OQSS的IIS的目录安全性配置为\"集成Windows自份验证\"");
                        break;
                    }
                case "ZENTEREN Not Inside":
                    {
                        ZENTERENUnits.tools.writeMessage("OQSS需要安装在域上的服务器");
                        break;
                    }
                default:
                    ZENTERENUnits.tools.writeMessage("Error:" + sRes);
                    break;
            }
        }
    }
    protected string doDomain(string sDomain)
    {
        string RetString = "";
        // The positions in both lists matter, because numeric results index them directly. The
        // empty third entry means a registration result of 2 yields "", which reaches the default
        // case above.
        string[] aRegMessages = ("Reg Success,Repleat,,Not Reg,UserNum Overflow").Split(',');
        string[] aLoginMessages = ("Login Success,Not User,PWD Error,Deled,Disabled,Group Disabled,Expire").Split(',');
        string sUser = Page.User.Identity.Name;
        if (sUser == "") return "Not Logon";
        sUser = sUser.Split('\\')[1];

        string sServer = System.Net.Dns.GetHostByName("").HostName;
        // The local host name must end with the domain, compared without regard to case. For
        // example, "web01.corp.local" passes for "corp.local". The length test runs first so that
        // Substring never gets a negative start.
        if (sServer.Length < sDomain.Length || sServer.Substring(sServer.Length - sDomain.Length).ToLower() != sDomain.ToLower())
        {
            return "ZENTEREN Not Inside";
        }

        try
        {
            DirectoryEntry de = new DirectoryEntry("LDAP://" + sDomain);
            DirectorySearcher ds = new DirectorySearcher(de);
            ds.Filter = "SAMAccountName=" + sUser;
            SearchResult res = ds.FindOne();
            // The searcher and entry are disposed of here, before res is checked.
            ds.Dispose();
            de.Dispose();
            if (res == null)
            {
                RetString = "Not User";
            }
            else
            {
                ZENTERENUnits.ZENTERENUser u = new ZENTERENUnits.ZENTERENUser();
                string sSqlUser = sUser.Replace("'", "''");
                // The stored password is read from UT and passed back in, so the Windows user
                // never types one. A result of 1 maps to "Not User" in aLoginMessages and triggers
                // auto-registration.
                int[] aLoginStatus = u.UserLogin(sUser, Convert.ToString(SqlHelper.GetSingle("SELECT TOP 1 PassWord FROM UT WHERE UserName='" + sSqlUser + "'")), true);
                if (aLoginStatus[1] == 1)
                {//自动注册
                    int GID = 0;
                    // GID starts at 0, so the ternary always takes the default group's GID.
                    GID = GID == 0 ? Convert.ToInt32(SqlHelper.GetSingle("SELECT TOP 1 GID FROM UserGroup WHERE IsDefault=1")) : GID;
                    // The new account gets a random GUID as its password. Later logins read it
                    // back from UT, so the user never needs to know it.
                    int iRegResult = u.newUser(sUser, Guid.NewGuid().ToString(), false, "", "", GID, 0, null);
                    if (iRegResult == 0)
                    {
                        // The password is read again because registration has just stored it.
                        aLoginStatus = u.UserLogin(sUser, Convert.ToString(SqlHelper.GetSingle("SELECT TOP 1 PassWord FROM UT WHERE UserName='" + sSqlUser + "'")), true);
                        RetString = aLoginMessages[aLoginStatus[1]];
                    }
                    else
                    {
                        // A nonzero iRegResult indexes aRegMessages; index 0 is the success path handled above.
                        RetString = aRegMessages[iRegResult];
                    }
                }
                else
                {
                    RetString = aLoginMessages[aLoginStatus[1]];
                }
            }
        }
        catch (System.Exception e1)
        {
            // The full exception text becomes the status, which Page_Load then shows after
            // "Error:".
            RetString = e1.ToString();
        }
        return RetString;
    }
}
