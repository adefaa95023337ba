/*
 * Lists the backup files in the oqsssystembackfile folder and, if asked, deletes chosen files or
 * clears the folder, driven by request parameters a and f. Each list ends with "?" and a new GUID
 * kept in ZENTERENApp.sAdmin. Delete requests must return that GUID after the first '?' of f, and
 * building a list replaces it. Names to delete are split on '|' and filtered before deletion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using ZENTERENUnits;


public partial class Form_getBackupFileList : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ZENTERENUser tempAuthUser = new ZENTERENUser();
        tempAuthUser.checkUserLogin(false);
        tools.checkAdmin();

        string tempAction = Request["a"];
        
        string tempFileList = Request["f"];

        // Deleting asks for the token of the last list, handed back after the first '?' of f.
        string tempToken = tempFileList != null && tempFileList.IndexOf('?') >= 0 ? tempFileList.Substring(tempFileList.IndexOf('?') + 1) : "";
        // Only the two delete actions need the token. An f with no '?' gives an empty token, which
        // is always refused.
        if ((tempAction == "d" || tempAction == "delall") && (tempToken == "" || tempToken != ZENTERENApp.sAdmin))
            tools.writeMessage("没有权限");

        if (tempAction == "d")
        {
            // Drops the token, so "a.zip|b.zip?abc" becomes "a.zip|b.zip".
            tempFileList = tempFileList.Substring(0, tempFileList.IndexOf('?'));
            tools.writeMessage("删除了" + delBackFile(tempFileList) + "个文件");
        }

        if (tempAction == "delall")
        {
            FileOption fopt = new FileOption();
            string MyRootPath = fopt.getZENTERENServerPath("", 1);
            fopt.delDirFile( MyRootPath + "//oqsssystembackfile//");

            tools.writeMessage("清除完成");
        }
        

        tools.writeMessage(getBackupList());
    }


    protected string getBackupList()
    {
        FileOption fopt = new FileOption();
        string MyRootPath = fopt.getZENTERENServerPath("", 1);
        string sfileList = fopt.getFileList(MyRootPath + "//oqsssystembackfile", "ok");

        // A new GUID per list makes the token from any earlier list stop matching.
        ZENTERENApp.sAdmin = System.Guid.NewGuid().ToString();

        return sfileList + "?" + ZENTERENApp.sAdmin;
    }

    protected string delBackFile(string fileList)
    {
        FileOption fopt = new FileOption();
        string MyRootPath = fopt.getZENTERENServerPath("", 1);

        string[] fileNames = getBackupFileNames(fileList.Split('|'));

        fopt.delMultiFile( fileNames,  MyRootPath + "//oqsssystembackfile//");

        // Counts the names kept by the filter, not the files confirmed deleted: "a.zip|..|b.zip"
        // reports 2.
        return fileNames.Length.ToString();
    }

    /// <summary>
    /// Drops "." and "..", and any name with a character from Path.GetInvalidFileNameChars, such as
    /// a path separator, so each kept entry is a plain file name.
    /// </summary>
    private static string[] getBackupFileNames(string[] names)
    {
        List<string> result = new List<string>();
        char[] invalidChars = Path.GetInvalidFileNameChars();
        foreach (string name in names)
        {
            if (name.IndexOfAny(invalidChars) >= 0 || name == "." || name == "..")
            {
                continue;
            }
            result.Add(name);
        }
        return result.ToArray();
    }
}
