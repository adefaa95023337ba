/*
 * Backs up the database, an uploads folder, or both into one timestamped zip and reports the
 * outcome. Page_Load runs the user and admin checks, reads the "db" and "dir" request flags, and
 * gets the database name from the connection string before calling doBackup. doBackup stages a SQL
 * backup file and a folder zip in a target directory, zips that directory into the final archive,
 * deletes the staged files, and returns either collected error text or "ok|" plus a download URL.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZENTERENUnits;
using ICSharpCode.SharpZipLib.Zip;

public partial class Form_backupdb : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region
    /// <summary>
    /// 当前用户的配置文件
    /// </summary>
    protected DefaultProfile Profile
    {
        get { return ((DefaultProfile)this.Context.Profile); }
    }

    /// <summary>
    /// 当前活动来源站点基架(site)上下文
    /// </summary>
    protected HttpApplication ApplicationInstance
    {
        get { return this.Context.ApplicationInstance; }
    }
    #endregion


    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUser zenterenUser = new ZENTERENUser();
        zenterenUser.checkUserLogin(false);
        ZENTERENUnits.tools.checkAdmin();
        {
            bool isBackupDb = (Request["db"] == "true");
            bool isBackupDir = (Request["dir"] == "true");
            string dbName;


            string conn = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ToString();
            // Takes the value of the second ';'-separated part, so "Server=x;Database=app;..."
            // gives "app"; a different key order yields the wrong name.
            dbName = conn.Split(';')[1].Split('=')[1];

            string resp = doBackup(isBackupDb, isBackupDir, dbName, "", "");
            ZENTERENUnits.tools.writeMessage(resp);
        }
    }

    protected string doBackup(bool isBackupDb,bool isBackupDir,string  sDbName,string sDirPath,string sTargetDir)
    {
        String resp = "";
        // The suffix records what was requested: both flags give "_DB_DIR.zip", neither gives a
        // bare ".zip".
        string backupFileName = "ZENTERENBackup_" + string.Format("{0:yyyy-MM-dd-HH-mm-ss}", DateTime.Now) + ((isBackupDb) ? "_DB" : "") + ((isBackupDir) ? "_DIR" : "") + ".zip";
        ZENTERENUnits.FileOption fo = new FileOption();
        string oqssserver = fo.getZENTERENServerPath("", 1);
        if (sTargetDir == "")
            sTargetDir = oqssserver + "\\oqsssystembackfile\\backup\\";
        if (sDirPath == "")
            sDirPath = oqssserver + "\\form\\ud\\";
        if (isBackupDb)
        {
            try
            {
                // Bracketing and doubling ']' keep the name a single identifier; the path doubles
                // quotes for the same reason inside its literal.
                string safeDbName = "[" + (sDbName ?? "").Replace("]", "]]") + "]";
                string safeTarget = (sTargetDir ?? "").Replace("'", "''");
                ZENTERENUnits.SqlHelper.ExecuteSql("backup database " + safeDbName + " to  disk='" + safeTarget + "DbBak.bak'");
            }
            catch (Exception e)
            {
                // Errors are collected, not thrown, so later steps still run; any text here stops
                // the "ok" reply.
                resp = e.ToString();
            }
        }
        if (isBackupDir)
        {
            try
            {
                FastZip zip = new FastZip();
                zip.CreateZip(sTargetDir + "UserDataBak.zip", sDirPath, true, "");
            }
            catch (Exception e)
            {
                resp += e.ToString();
            }
        }
        try
        {
            FastZip zip = new FastZip();
            // The staging directory is zipped recursively, so anything else left in it is archived
            // too.
            zip.CreateZip(oqssserver + "\\oqsssystembackfile\\" + backupFileName, sTargetDir, true, "");
        }
        catch (Exception e)
        {
            resp += e.ToString();
        }
        try
        {
            // Clearing the staged files keeps them out of the next run's archive.
            fo.delMultiFile(new String[2] { "DbBak.bak", "UserDataBak.zip" }, sTargetDir);
        }
        catch (Exception e)
        {
            resp += e.ToString();
        }
        if (resp == "")
        {
            string uri = Request.Url.AbsoluteUri;
            uri = uri.Substring(0, uri.LastIndexOf('/'));
            // Drops the page name and its folder, so ".../form/backupdb.aspx" becomes
            // ".../oqsssystembackfile/<name>.zip".
            uri = uri.Substring(0, uri.LastIndexOf('/')) + "/oqsssystembackfile/" + backupFileName;
            resp = "ok|" + uri;
        }
        return resp;
    }

}
