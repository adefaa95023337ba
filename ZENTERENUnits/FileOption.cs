/*
 * Provides file, upload, path, HTML-template and survey-table helpers for an ASP.NET application.
 * Most methods reach the current request through HttpContext.Current, so they must run inside a
 * request. Uploads pass each posted file's extension through checkFileType, which checks it
 * against the list and mode set by the constructor. getServerPath, getZENTERENServerPath and
 * getUserServerPath build on one another to turn virtual paths into physical folders.
 * updateTempLatePath runs easyHTML and then regex rewrites to repoint template resources.
 * createSQL assembles a CREATE TABLE statement whose column sizes come from createSQLFieldLength.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Security.Cryptography;
using System.Web;
using System.Data.OleDb;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml;

namespace ZENTERENUnits {
    public class FileOption {
        /// <summary>
        /// Extension list, such as ".jpg.png", lower-cased by the constructor with one "."
        /// appended, so ".png" is matched by looking for ".png." in ".jpg.png.".
        /// </summary>
        private string sFileTypeList_ = "";
        /// <summary>
        /// Only the exact value "black" selects black-list mode; any other value acts as a white
        /// list.
        /// </summary>
        private string sListMode_ = "white";
        public FileOption()
        {
            // With no list given this becomes ".", so in the default white-list mode every
            // extension is rejected.
            sFileTypeList_ = sFileTypeList_.ToLower() + ".";
        }
        public FileOption(string sInput, string sListMode)
        {
            // sInput must not be null, because ToLower is called on it.
            sFileTypeList_ = sInput.ToLower()+".";
            sListMode_ = sListMode;
        }
        public bool checkFileType(string sInput) {
            if (sInput == "") {
                // An empty extension is rejected in both modes, so a name with no dot never
                // passes, even under a black list.
                return false;
            }
            // A white list passes only the listed types, a black list only the others.
            if((sFileTypeList_.IndexOf(sInput+".") < 0) == (sListMode_ != "black")){
                // Worked case: white list ".jpg.", input ".gif": not found is true and white mode
                // is true, so the file is rejected.
                return false;
            }
            return true;
        }
        public int uploadToDisk(HttpPostedFile posteFile,string sSavePath) {
            posteFile.SaveAs(sSavePath);
            // Returns the posted size in bytes, read after the file has been saved.
            return posteFile.ContentLength;
        }
        public ArrayList uploadMultiFileToDisk(string sSavePath) {
            ArrayList asInfoList = new ArrayList();
            int iTotalFileSize = 0;
            int iTotalFileNum = 0;
            int iTotalUploadFileNum = 0;
            // The file name is appended to this path with no separator added, so the path must
            // already end in one.
            sSavePath = sSavePath.ToLower();
            //循环得到所有的文件
            for (int i = 0; i < HttpContext.Current.Request.Files.Count; i++) {
                //获得上传文件
                
                if (HttpContext.Current.Request.Files[i].FileName != "") {
                    // The extension is taken from the client-sent name, lower-cased, before any
                    // saving is tried.
                    if (checkFileType(getExpName(HttpContext.Current.Request.Files[i].FileName.ToLower()))) {
                        try {
                            //在指定目录保存文件
                            string sFileName = Path.GetFileName(fromPathgetFileName(HttpContext.Current.Request.Files[i].FileName.ToLower()).Replace('/', '\\'));
                            // The check is repeated on the reduced name, and names that are empty,
                            // "." or ".." are sent to the catch by throwing.
                            if (sFileName == "" || sFileName == "." || sFileName == ".." || !checkFileType(getExpName(sFileName)))
                            {
                                throw new IOException();
                            }
                            HttpContext.Current.Request.Files[i].SaveAs(sSavePath + sFileName);
                        } catch (Exception exc) {
                            HttpContext.Current.Response.Write("上传中出现错误");
                            // Response.End stops the request here, so the remaining files are not
                            // handled and no list is returned.
                            HttpContext.Current.Response.End();
                        }
                        // Sizes are added up in bytes; the reports divide by 1000 with integer
                        // division, so 1500 bytes shows as 1kb and 999 bytes as 0kb.
                        iTotalFileSize += HttpContext.Current.Request.Files[i].ContentLength;
                        asInfoList.Add(HttpContext.Current.Request.Files[i].FileName + "上传完成[" + Convert.ToString(HttpContext.Current.Request.Files[i].ContentLength / 1000) + "kb]");
                        iTotalUploadFileNum++;
                    } else {
                        asInfoList.Add(HttpContext.Current.Request.Files[i].FileName + "文件类型被禁用，未被上传");
                    }
                    // This counts every non-empty file field, accepted or rejected; empty fields
                    // are skipped without a message.
                    iTotalFileNum++;
                }
            }
            // The summary is always the last entry, after one message per non-empty file field.
            asInfoList.Add("上传了"+ iTotalFileNum.ToString() + "个文件，成功上传了" + iTotalUploadFileNum.ToString() + "个文件，共：" + Convert.ToString(iTotalFileSize/1000)+"kb。");
            return asInfoList;
        }
        public string fromPathgetFileName(string sPath) {
            // The result includes the backslash itself, which uploadMultiFileToDisk then removes
            // with Path.GetFileName.
            if (sPath.IndexOf("\\") > 0)
            {
                return sPath.Substring(sPath.LastIndexOf("\\"));
            }
            return sPath;
        }

        /// <param name="sPath">当前目录（如/aa/bb/cc.aspx）中的路径</param>
        /// <param name="iDepth">需要去掉的文件级数</param>
        public string getZENTERENPath(string sPath,int iDepth) {
            // Drops iDepth trailing segments: "/aa/bb/cc.aspx" with depth 2 gives "/aa". If no "/"
            // is left, Substring(0, -1) throws, so iDepth must not exceed the number of slashes.
            for (int i = 0; i < iDepth; i++) {
                sPath = sPath.Substring(0, sPath.LastIndexOf("/"));
            }
            return sPath;
        }

        public string getZENTERENServerPath(string sFile,int iDepth)
        {
            // The same trimming as getZENTERENPath, applied to the mapped physical path with
            // backslashes.
            sFile = getServerPath(sFile);
            for (int i = 0; i < iDepth; i++)
            {
                sFile = sFile.Substring(0, sFile.LastIndexOf("\\"));
            }
            return sFile;
        }

        /// <param name="sFilePath">如：/aa/b/cc.aspx</param>
        public string getServerPath(string sFilePath) {
            // An empty path maps "." (the current request's folder). Slashes become backslashes
            // and trailing backslashes are trimmed, so callers add their own separator.
            return (HttpContext.Current.Server.MapPath(sFilePath == "" ? "." : sFilePath).Replace('/', '\\').TrimEnd('\\'));
        }

        /// <summary>
        /// 获得用户文件夹路径
        /// </summary>
        public string getUserServerPath(string sRefFile,int iDepth,int UID) {
            string sUserPath = "";

            sUserPath = getZENTERENServerPath(sRefFile, iDepth);
            sUserPath = sUserPath + "\\ud\\u" + UID.ToString();

            return sUserPath;
        }

        /// <param name="sPath">完整物理路径，如：e:/test/</param>
        /// <param name="sInfoMode">空、其它 文件是否属性详细信息</param>
        public string getFileList(string sPath,string sInfoMode) {
            //先得到文件夹中的所有文件
            string[] realpath = System.IO.Directory.GetFiles(sPath);
            // A non-empty mode produces "name@length@lastaccess@extension" entries; an empty mode
            // produces bare file names. Subfolders are not listed.
            if (sInfoMode != "")
            {
                for (int i = 0; i < realpath.Length; i++)
                {
                    //文件对象
                    System.IO.FileInfo fl = new System.IO.FileInfo(realpath[i]);
                    // Length is in bytes, LastAccessTime is formatted with the current culture,
                    // and Extension includes the dot.
                    realpath[i] = fl.Name + "@" + fl.Length.ToString() + "@" + fl.LastAccessTime + "@" + fl.Extension;
                }
            }
            else {
                for (int i = 0; i < realpath.Length; i++)
                {
                    //文件对象
                    System.IO.FileInfo fl = new System.IO.FileInfo(realpath[i]);
                    realpath[i] = fl.Name;
                }
            }
            // Entries are joined with "|"; an empty folder gives an empty string.
            return string.Join("|", realpath); 
        }
        public string getExpName(string sInput) {
            // Returns the text from the last dot, dot included: "a.tar.gz" gives ".gz", and a name
            // with no dot gives "".
            if(sInput.IndexOf(".")>=0)
            {
                return sInput.Substring(sInput.LastIndexOf("."));
            }
            return "";
        }
        public void delFile(string sPath) {
            FileInfo fl = new FileInfo(sPath);
            // FileInfo.Delete does nothing when the file does not exist.
            fl.Delete();
        }
        public void changeFileName(string sPath,string sNewName) {
            FileInfo fl = new FileInfo(sPath);
            // Renaming happens only when the source exists; sNewName is taken as the complete
            // destination path.
            if (fl.Exists) {
                fl.MoveTo(sNewName);
            }
        }
        public void createFile(string sPath, string sFileContent)
        {
            // Passing false overwrites any existing file. WriteLine adds a line break after the
            // content.
            StreamWriter tw = new StreamWriter(sPath, false, System.Text.Encoding.GetEncoding("utf-8"));
            tw.WriteLine(sFileContent);
            tw.Close();
            tw.Dispose();
        }
        public void delMultiFile(string[] aFile,string sPath) {
            foreach (string mFile in aFile) {
                // Each name is appended straight onto sPath, so sPath must end with a separator.
                delFile(sPath + mFile);
            }
        }
        public void delDirFile(string sPath) {
            string sFileList = getFileList(sPath, "");
            // getFileList in bare-name mode gives "a.txt|b.txt". Removing empty entries makes an
            // empty folder delete nothing.
            string[] realpath = sFileList.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string mFile in realpath)
            {
                delFile(sPath + mFile);
            }
        }
        public void uploadToDB(OleDbConnection oConn, string sSQL,HttpPostedFile posteFile, string sFieldName) {
            // OLE DB parameters are bound by position, so sSQL needs one placeholder for the file
            // bytes; sFieldName only names the parameter.
            OleDbCommand dbcParam = new OleDbCommand(sSQL, oConn);
            //上传文件大小
            byte[] myData = new Byte[posteFile.ContentLength];
            // The whole upload is read into a buffer sized to ContentLength with a single Read
            // call.
            posteFile.InputStream.Read(myData, 0, posteFile.ContentLength);
            dbcParam.Parameters.AddWithValue(sFieldName, myData);
            //打开链接
            if (oConn.State == ConnectionState.Closed)
            {
                // The connection is opened only if it is closed and is left open afterwards, so
                // the caller keeps ownership of it.
                oConn.Open();
            }
            //执行
            dbcParam.ExecuteNonQuery();
        }
        public string readFile(string sPath) {
            // The whole file is read as UTF-8 and returned as one string.
            StreamReader sr = new StreamReader(sPath, Encoding.GetEncoding("UTF-8"));
            string fileSContent = sr.ReadToEnd();
            sr.Close();
            return fileSContent;
        }
        /// <param name="sTempLateFileName">文件名</param>
        public string getTempLatePath(string sTempLateFileName) {
            // Joins the physical folder of the current request with a forward-slash "/TempLate/"
            // segment.
            return (getServerPath("") + "/TempLate/" + sTempLateFileName);
        }
        public string updateTempLatePath(string sTempLateHTML, string sURL) {
            //style
            sTempLateHTML = easyHTML(sTempLateHTML,sURL);
            //background&img
            sTempLateHTML = Regex.Replace(sTempLateHTML, @"url\((surveystyle/[^>'""\)]+)\)", "url(" + sURL + "$1)", RegexOptions.IgnoreCase);
            // easyHTML runs first so link hrefs are prefixed too; the line above handles CSS
            // url(...), and this one handles attributes. With sURL "/s/", src="surveystyle/a.gif"
            // becomes src="/s/surveystyle/a.gif".
            sTempLateHTML = Regex.Replace(sTempLateHTML, "(background|src)=\"(surveystyle/[^>'\"/)]+)", "$1=\"" + sURL + "$2", RegexOptions.IgnoreCase);
            return sTempLateHTML;
        }
        #region//格式化html文件 getStyle，goodHTML，easyHTML
        /// <summary>
        /// 将页面中的样式表链接和style移到body中
        /// </summary>
        public string easyHTML(string sInput, string sURL)
        {
            string sCssList = "";
            string sStyleList = "";
            // Matches only links whose first attribute is href. Group 1 takes the value up to the
            // next space, quotes included, and the quotes are stripped below.
            Regex rex = new Regex(@"<link[ ]{1,}href=([^ ]*)[^>]*>", RegexOptions.IgnoreCase);

            // 对以上定义进行匹配
            MatchCollection matches = rex.Matches(sInput);
            string sCssURL = "";
            for (int i = 0; i < matches.Count; i++)
            {
                sCssURL = matches[i].Groups[1].Value;
                if (sCssURL != "")
                {
                    sCssURL = Regex.Replace(sCssURL, "'|\"", "");
                    // Given href="css/a.css", this builds <link href='{sURL}css/a.css'
                    // rel='stylesheet' type='text/css' />.
                    sCssList = sCssList + "<link href='" + sURL + sCssURL + "' rel='stylesheet' type='text/css' />\r\n";
                }
            }

            // The matched links are removed from the document so they can be moved below.
            sInput = Regex.Replace(sInput, @"<link[ ]{1,}href=([^ ]*)[^>]*>", "", RegexOptions.IgnoreCase);

            // Only style blocks whose content holds no "<" or ">" are matched.
            rex = new Regex(@"<style[^>]*>[^<>]*</style>", RegexOptions.IgnoreCase);

            // 对以上定义进行匹配
            matches = rex.Matches(sInput);
            for (int i = 0; i < matches.Count; i++)
            {
                sStyleList = sStyleList + matches[i].Groups[0].Value + "\r\n";
            }

            sInput = Regex.Replace(sInput, @"<style[^>]*>[^<>]*</style>", "", RegexOptions.IgnoreCase);

            // Every body tag is replaced by a bare <body> followed by the collected links and
            // styles, so its attributes are dropped. Without a body tag, the removed links and
            // styles do not come back.
            sInput = Regex.Replace(sInput, @"<body[^>]*>", "<body>" + sCssList + sStyleList, RegexOptions.IgnoreCase);
            return sInput;
        }

        public string goodHTML(string sInput)
        {
            string sCssList = "";
            string sStyleList = "";
            // Matches links that have at least one attribute before href. They are kept verbatim,
            // with no URL prefix, unlike in easyHTML.
            Regex rex = new Regex(@"<link[ ]{1,}[^>]* href=([^ ]*)[^>]*>", RegexOptions.IgnoreCase);

            // 对以上定义进行匹配
            MatchCollection matches = rex.Matches(sInput);
            for (int i = 0; i < matches.Count; i++)
            {
                sCssList = sCssList + matches[i].Groups[0].Value + "\r\n";
            }

            sInput = Regex.Replace(sInput, @"<link[ ]{1,}[^>]* href=([^ ]*)[^>]*>", "", RegexOptions.IgnoreCase);

            rex = new Regex(@"<style[^>]*>[^<>]*</style>", RegexOptions.IgnoreCase);

            // 对以上定义进行匹配
            matches = rex.Matches(sInput);
            for (int i = 0; i < matches.Count; i++)
            {
                sStyleList = sStyleList + matches[i].Groups[0].Value + "\r\n";
            }

            sInput = Regex.Replace(sInput, @"<style[^>]*>[^<>]*</style>", "", RegexOptions.IgnoreCase);

            // The collected links and styles are placed right after a bare <head>, and any head
            // attributes are dropped.
            sInput = Regex.Replace(sInput, @"<head[^>]*>", "<head>" + sCssList + sStyleList, RegexOptions.IgnoreCase);
            return sInput;
        }
        #endregion
        #region//数据表、结果安全XML格式文件（result,userinfo,respinfo）相关函数 creatSQL,createSQLFieldLength

        /// <param name="xnlItem">题目子节点列表</param>
        /// <param name="sTableName">表名</param>
        /// <param name="iLastOIDLen">自动增量ID的长度</param>
        public string createSQL(XmlNodeList xnlItem,string sTableName,int iLastOIDLen) {
            StringBuilder sbResultSQL = new StringBuilder();
            // Fixed columns come first. COUNTER and the Memo type used below are Jet/Access SQL
            // types.
            sbResultSQL.Append("CREATE TABLE " + sTableName + " (ID COUNTER ,IP VARCHAR(15),[GUID] INT ,SUBMITTIME DATETIME,Point INT,TestPoint INT,AnswerTime INT DEFAULT 0,Finger VARCHAR(50) ");
            int i = 0;//通用循环变量
            int j = 0;//通用循环变量
            #region//题目相关字段
            // Each item adds columns by its IT attribute, named "F" plus an item or sub-item ID;
            // an unknown IT adds none.
            for (int k = 0; k < xnlItem.Count; k++)
            {
                XmlElement xeElement = (XmlElement)xnlItem[k];
                string sIID = xeElement.GetAttribute("IID");//题目ID
                string sIT = xeElement.GetAttribute("IT");//题目属性

                switch (sIT)
                {
                    case "1":
                        sbResultSQL.Append(",F" + sIID + " VARCHAR(" + Convert.ToString(createSQLFieldLength(xeElement.GetAttribute("DF"), 1, 0,iLastOIDLen)) + ")");
                        break;
                    case "2":
                        sbResultSQL.Append(",F" + sIID + " INT");
                        break;
                    case "3":
                    case "13":
                    case "16":
                    case "23":
                        sbResultSQL.Append(",F" + sIID + " Memo");
                        break;
                    case "7":
                    case "19":
                    case "22":
                        // SI lists sub-item IDs, and each one gets an INT column; IT 19 also gives
                        // each an _Input text column.
                        string[] asIDList = xeElement.GetAttribute("SI").Split(',');
                        for (i = 0; i < asIDList.Length; i++)
                        {
                            sbResultSQL.Append(",F" + asIDList[i] + " INT");
                        }
                        if (sIT == "19")
                        {
                            for (i = 0; i < asIDList.Length; i++)
                            {
                                sbResultSQL.Append(",F" + asIDList[i] + "_Input VARCHAR(" + Convert.ToString(createSQLFieldLength(xeElement.GetAttribute("DF"), 191, 0,iLastOIDLen)) + ")");
                            }
                        }
                        break;
                    case "8":
                    case "9":
                    case "10":
                    case "27":
                        // The size comes from the option count in OS. With OS "1,2,3", no
                        // SelectNum and iLastOIDLen 2, createSQLFieldLength gives 3*2-1 = 5.
                        sbResultSQL.Append(",F" + sIID + " VARCHAR(" + Convert.ToString(createSQLFieldLength(xeElement.GetAttribute("DF"), Convert.ToInt16(sIT), xeElement.GetAttribute("OS").Split(',').Length,iLastOIDLen)) + ")");
                       if (sIT == "9")
                        {
                            // Type 9 adds one _Input column sized by rule code 81.
                            sbResultSQL.Append(",F" + sIID + "_Input VARCHAR(" + Convert.ToString(createSQLFieldLength(xeElement.GetAttribute("DF"), 81, 0,iLastOIDLen)) + ")");
                        }  
                        else if (sIT == "27"){
                                //下拉问卷型单选,如果有其他选项则增加输入框
                                string[] asValueList = xeElement.GetAttribute("OS").Split(',');
                                for (i = 0; i < asValueList.Length; i++)
                                {
                                    // Type 27 adds one input column per OS value, named
                                    // F{IID}_Input_{value}.
                                    sbResultSQL.Append(",F" + sIID + "_Input_" + asValueList[i] + " VARCHAR(" + Convert.ToString(createSQLFieldLength(xeElement.GetAttribute("DF"), 271, 0,iLastOIDLen)) + ")");
                                }
                        }
                        break;
                    case "12":
                        // With 4 options and iLastOIDLen 1, the length is 4*(1+2)+1 = 13.
                        sbResultSQL.Append(",F" + sIID + " VARCHAR(" + Convert.ToString(createSQLFieldLength(xeElement.GetAttribute("DF"), Convert.ToInt16(sIT), xeElement.GetAttribute("OS").Split(',').Length,iLastOIDLen)) + ")");
                        break;
                    case "15":
                    case "20":
                        string[] asSonIDList = xeElement.GetAttribute("SI").Split(',');
                        for (i = 0; i < asSonIDList.Length; i++)
                        {
                            // Every sub-item gets the same multi-select length, worked out from
                            // the item's DF and OS.
                            sbResultSQL.Append(",F" + asSonIDList[i] + " VARCHAR(" + Convert.ToString(createSQLFieldLength(xeElement.GetAttribute("DF"), Convert.ToInt16(sIT), xeElement.GetAttribute("OS").Split(',').Length,iLastOIDLen)) + ")");
                        }
                        if (sIT == "20")
                        {//有填空
                            for (i = 0; i < asSonIDList.Length; i++)
                            {
                                sbResultSQL.Append(",F" + asSonIDList[i] + "_Input VARCHAR(" + Convert.ToString(createSQLFieldLength(xeElement.GetAttribute("DF"), 201, 0,iLastOIDLen)) + ")");
                            }

                        } break;
                    case "5":
                    case "26":
                        sbResultSQL.Append(",F" + sIID + " INT");
                        // An INT column plus an _Input text column sized by the single-line text
                        // rules (code 1).
                        sbResultSQL.Append(",F" + sIID + "_Input VARCHAR(" + Convert.ToString(createSQLFieldLength(xeElement.GetAttribute("DF"), 1, 0,iLastOIDLen)) + ")");
                        break;
                    case "4":
                    case "6":
                    case "11":
                        sbResultSQL.Append(",F" + sIID + " INT");
                        break; 
                    case "17":
                        // DF must hold at least seven "|"-separated fields; when the seventh is
                        // "SaveTo:DB", an IMAGE column holds the file bytes.
                        if ((xeElement.GetAttribute("DF").Split('|')[6] == "SaveTo:DB"))
                        {
                            sbResultSQL.Append(",F" + sIID + " IMAGE");
                        }
                        sbResultSQL.Append(",F" + sIID + "_FileName VARCHAR(50)");
                        break;
                    case "18":
                    case "24":
                        //y轴
                        string[] asIDYList = xeElement.GetAttribute("SI").Split(',');
                        //x轴
                        string[] asIDXList = xeElement.GetAttribute("SO").Split(',');
                        // One INT column per row and column pair: two SI IDs and three SO IDs give
                        // six columns named F{y}_{x}.
                        for (i = 0; i < asIDYList.Length; i++)
                        {
                            for (j = 0; j < asIDXList.Length; j++)
                            {
                                sbResultSQL.Append(",F" + asIDYList[i] + "_" + asIDXList[j] + " INT");
                            }
                        }
                        break;
                    case "21":
                        string[] asSUIDList = xeElement.GetAttribute("SI").Split(',');
                        for (i = 0; i < asSUIDList.Length; i++)
                        {
                            sbResultSQL.Append(",F" + asSUIDList[i] + " INT");
                        }
                        break;
                    case "25":
                        sbResultSQL.Append(",F" + sIID + " Float");
                        break;
                    default:
                        break;
                }
            }
            #endregion
            // Closes the column list; the statement is returned, not run.
            sbResultSQL.Append(")");
            return sbResultSQL.ToString();
        }

        /// <summary>
        /// 计算结果表字段的长度
        /// </summary>
        public int createSQLFieldLength(string sDataFormat,int IT,int iOptionNum,int iLastOIDLen) {
            // Values of zero or below are treated as 1, so multiplying by the length never gives
            // zero from this side.
            iLastOIDLen = iLastOIDLen <= 0 ? 1 : iLastOIDLen;
            int iResult = 0;
            string sMaxLen = "";
            switch (IT) { 
                case 1://单行文本
                case 51://单行手风琴
                case 81://问答填充题输入
                case 191://多项填充题输入
                case 201://单项填空题输入
                case 261:
                case 271://下拉矩阵输入
                    // The markers are checked in order, the first match wins, and each needs a
                    // comma on both sides, so DF must be comma-wrapped.
                    if (sDataFormat.IndexOf(",Mob:1,") >= 0)
                    {
                        iResult = 11;
                    }
                    else if (sDataFormat.IndexOf(",Date:1,") >= 0)
                    {
                        iResult = 10;
                    }
                    else if (sDataFormat.IndexOf(",Post:1,") >= 0)
                    {
                        iResult = 6;
                    }
                    else if (sDataFormat.IndexOf(",IDCard:1,") >= 0)
                    {
                        iResult = 18;
                    }
                    else if (sDataFormat.IndexOf(",Len:1,") >= 0)
                    {
                        // DF ",Len:1,MaxLen:80," leaves "80," after "MaxLen:", which parses to 80.
                        // Text that cannot be parsed gives 100.
                        sMaxLen = sDataFormat.Substring(sDataFormat.IndexOf("MaxLen:") + 7);
                        try
                        {
                            iResult = Convert.ToInt16(sMaxLen.Substring(0, sMaxLen.IndexOf(',')));
                        }
                        catch (Exception exc)
                        {
                            iResult = 100;
                        }

                    }
                    else
                    {
                        iResult = 50;
                    }
                    // Whatever rule chose it, the text length is capped at 200.
                    if (iResult > 200)
                    {
                        iResult = 200;
                    }
                    break;
                case 8:
                case 9:
                case 10:
                case 15:
                case 20:
                case 27://多选
                    if (sDataFormat.IndexOf(",SelectNum:1,") >= 0)
                    {
                        // Reads the number after "MaxSelect:" up to the next comma the same way;
                        // text that cannot be parsed gives 10.
                        sMaxLen = sDataFormat.Substring(sDataFormat.IndexOf("MaxSelect:") + 10);
                        try
                        {
                            iResult = Convert.ToInt16(sMaxLen.Substring(0, sMaxLen.IndexOf(',')));
                        }
                        catch (Exception exc)
                        {
                            iResult = 10;
                        }

                    }
                    //最大选项长度
                    if (iResult == 0)
                    {
                        // Without SelectNum, the option count is used as the most selections.
                        iResult = iOptionNum;
                    }
                    if (iResult > 100)
                    {
                        iResult = 100;
                    }
                    // MaxSelect 3 and iLastOIDLen 2 give 3*2-1 = 5.
                    iResult = iResult * iLastOIDLen - 1;
                    break;
                case 12:
                    //最大选项长度
                    if (iResult == 0)
                    {
                        // iResult is still 0 on entry here, so case 12 always uses the option
                        // count and never reads DF.
                        iResult = iOptionNum;
                    }
                    if (iResult > 100)
                    {
                        iResult = 100;
                    }
                    iResult = iResult * (iLastOIDLen + 1 + 1) + 1;
                    break;
            }
            // IT codes not listed in the switch return 0.
            return iResult;
        }
        #endregion
        public string getStyle(string sInput)
        {
            string sResult = "";
            Regex rex = new Regex(@"<style[^>]*>([^<]*)</style>", RegexOptions.IgnoreCase);

            // 对以上定义进行匹配
            MatchCollection matches = rex.Matches(sInput);

            foreach (Match match in matches)
            {
                // The inner text of all style blocks is joined with no separator; a block
                // containing "<" is not matched.
                sResult = sResult + match.Groups[1];
            }
            return sResult;
        }

        /// <summary>
        /// 获取创建expand文件block的相关信息
        /// </summary>
        /// <param name="sCode"></param>
        /// <returns></returns>
        public string[] getExpandInfo(string sCode)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(sCode);
            // Needs at least two top-level nodes; it takes the children of the second one's last
            // child and returns each child's inner XML.
            XmlNodeList xNodeList = xDoc.ChildNodes[1].LastChild.ChildNodes;
            string[] infoList = new string[xNodeList.Count];
            for (int i = 0; i < xNodeList.Count; i++)
            {
                infoList[i] = xNodeList[i].InnerXml;
            }
            return infoList;
        }
        /// <summary>
        /// 获得表单的相关信息
        /// </summary>
        public string[] getFormExpand(string sCode)
        {
            string[] result = new string[2];
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(sCode);
            XmlNodeList xNodeList = xDoc.FirstChild.ChildNodes;
            return result;
        }

        public void ExportExcel(string filename, string table, string fileFormat, System.Web.UI.Page p)
        {
            //这里一定要清空，否则还是原来调试页面的格式
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.Buffer = true;
            HttpContext.Current.Response.Charset = "utf-8";//设置字符集
            // The meta tag is put before the table so the table is read as UTF-8.
            table = "<meta http-equiv='content-type' content='application/ms-excel; charset=UTF-8'/>" + table;
            // The download name is filename followed by fileFormat, such as "report" plus ".xls".
            HttpContext.Current.Response.AppendHeader("Content-Disposition", " attachment;filename=" + filename + fileFormat);
            HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.GetEncoding("utf-8");//设置HTTP输出流的编码
            HttpContext.Current.Response.ContentType = "application/ms-excel";//指定输出流的“软件类型”
            p.EnableViewState = false;
            System.IO.StringWriter tw = new System.IO.StringWriter();
            System.Web.UI.HtmlTextWriter hw = new System.Web.UI.HtmlTextWriter(tw);
            p.RenderControl(hw);
            HttpContext.Current.Response.Write(table);
            // Response.End ends the request, so code after this call in the caller does not run.
            HttpContext.Current.Response.End();
        }
    }
}
