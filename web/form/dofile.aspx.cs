/*
 * Deletes the pipe-separated file names given in the "f" request value from the logged-in user's
 * clientres folder, then writes that folder's file list as the whole response.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;

public class Form_dofile : System.Web.UI.Page, IRequiresSessionState
{
	public Form_dofile()
	{
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		//检查用户是否已经登录,并返回用户的ID
		ZENTERENUnits.ZENTERENUser user = new ZENTERENUnits.ZENTERENUser();
		// The returned ID picks the per-user folder for both deleting and listing.
		int iUserID = user.checkUserLogin(true);

		ZENTERENUnits.FileOption fileOption = new ZENTERENUnits.FileOption();
		string strFiles = Request["f"];
		string strFileList;

		//删除指定的文件
		if (!string.IsNullOrEmpty(strFiles))
		{
			fileOption.delMultiFile(strFiles.Split(new char[] { '|' }),
				fileOption.getServerPath("") + "\\ud\\u" + iUserID.ToString() + "\\clientres\\");
		}

		//取得文件列表
		strFileList = fileOption.getFileList(fileOption.getServerPath("ud//u" + iUserID.ToString() + "//clientres"), "a");
		Response.Write(strFileList);
		// Ends the response so nothing follows the list.
		Response.End();
	}
}
