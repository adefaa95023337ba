/*
 * Manages survey forms: it reverts or deletes a generated form with its answer table and generated
 * files, creates and checks one-time passwords, and screens requests before a form is shown or an
 * answer is accepted. Form settings arrive as an ArrayList whose third element is a '|'-separated
 * flag string. checkFormPara_Share checks the common flags, and checkFormPara_Front and
 * checkFormPara_Back call it first and then add their own checks. A failed check redirects the
 * response and ends it, so a caller continues only when every check passed. The submit path reads
 * answers posted as "I" plus an item id and compares them with columns "F" plus that id in table Z
 * plus the form ID, through checkOncePSW, checkQuota, checkRepeatAnswer and getAnswerPoint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Xml;
using System.Web;
using System.Text.RegularExpressions;

namespace ZENTERENUnits
{
    /// <summary>
    /// 问卷操作,此类尽量用静态方法
    /// </summary>
    public class ZENTERENFormOption
    {
        /// <summary>
        /// The class holds no fields. Each method works only from its arguments, the current
        /// HttpContext and what SqlHelper and FileOption reach, so instances can be created freely.
        /// </summary>
        public ZENTERENFormOption()
        { 
        
        }
        #region 问卷生成
        /// <summary>
        /// 反生成问卷：删除数据表、清除扩展信息、删除生成的文件
        /// </summary>
        /// <param name="FID">问卷ID</param>
        /// <returns>execute result</returns>
        public string unGenerateForm(int FID, int UID)
        {
            //检查问卷是否存在
            if (SqlHelper.GetSingle("SELECT TOP 1 FID FROM Form WHERE FID=" + FID + " AND UID=" + UID + " AND EditStatus=2") == null)
                return "Not Data";

            //执行部分
            ArrayList al = new ArrayList();
            al.Add("DROP TABLE Z" + FID);
            al.Add("UPDATE Form SET EditStatus=0,DataNum=0 WHERE FID=" + FID + " AND UID=" + UID);
            // The answer table is dropped first. The form row is then set back to EditStatus 0
            // with DataNum 0, so it no longer meets the EditStatus=2 test above, and a repeated
            // call returns "Not Data" instead of acting twice.
            SqlHelper.ExecuteSql("DROP TABLE Z" + FID);
            SqlHelper.ExecuteSql("UPDATE Form SET EditStatus=0,DataNum=0 WHERE FID=" + FID + " AND UID=" + UID);

            //反生成问卷XML、数据表中的扩展信息清除掉
            string oXML = Convert.ToString(SqlHelper.GetSingle("SELECT TOP 1 FormXML FROM Form WHERE UID=" + UID + " AND FID=" + FID));
            // FormXML is read after the status update. The F root must contain an Expand element,
            // because SelectSingleNode returns null when the path is absent and assigning InnerXml
            // then throws. The whole Expand content is replaced by a fixed set of empty child
            // elements, which clears every extension setting at once.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(oXML);
            xmlDoc.SelectSingleNode("F/Expand").InnerXml = "<Logic/><ItemLogic/><URLPara/><DropDownBox/><MultiReject/><ProgressiveAsk/><AnswerAndPoint/><AnswerQuote/><Rating/><Quota/><NotRepeatField></NotRepeatField><AssignAnswer/><IPArea></IPArea>";
            oXML = xmlDoc.OuterXml;
            // The XML text goes to ExecuteSql as a separate argument for @Content rather than
            // being concatenated into the statement, so quotes inside the XML do not end the SQL
            // text.
            SqlHelper.ExecuteSql("UPDATE Form SET FormXML=@Content WHERE UID=" + UID + " AND FID=" + FID, oXML);

            //删除aspx页、js文件、cs、stat（统计数据）,删除部分只能判断文件是否存在而不清楚是否写权限问题
            FileOption fo = new FileOption();
            // getUserServerPath is called with "a.htm", mode 1 and the user ID, and "\\f" + FID is
            // appended to the result. For FID 12 the generated files are f12.cs, f12.js and
            // f12.aspx, and the statistics file is stat12.cs in the same place.
            string fileName_Head = fo.getUserServerPath("a.htm", 1, UID) + "\\f" + FID;
            string delName_Stat = fo.getUserServerPath("a.htm", 1, UID) + "\\stat" + FID + ".cs";
            // The files are deleted after the database changes. No result of delFile is examined,
            // and the method returns "ok" whatever happens to the files.
            fo.delFile(fileName_Head + ".cs");
            fo.delFile(fileName_Head + ".js");
            fo.delFile(fileName_Head + ".aspx");
            fo.delFile(delName_Stat);
            return "ok";
        }
        /// <summary>
        /// 删除问卷( 真删除,同时删除数据表 )
        /// </summary>
        /// <param name="FID">问卷ID</param>
        /// <returns>execute result</returns>
        public string delForm(int FID, int UID)
        {
            // Only a generated form (EditStatus 2) that belongs to UID is removed. Any other
            // FID/UID pair returns "Not Data" and changes nothing.
            if (SqlHelper.GetSingle("SELECT TOP 1 EditStatus FROM Form WHERE FID=" + FID + " AND UID=" + UID + " AND EditStatus=2") == null)
                return "Not Data";

            //执行部分
            ArrayList al = new ArrayList();
            al.Add("DROP TABLE Z" + FID);
            al.Add("DELETE FROM Form WHERE FID=" + FID + " AND UID=" + UID);
            // The answer table goes first and then the form row itself. Unlike unGenerateForm, no
            // XML is rewritten, because the whole row is gone, and only the f-prefixed .cs, .js
            // and .aspx files are deleted.
            SqlHelper.ExecuteSql("DROP TABLE Z" + FID);
            SqlHelper.ExecuteSql("DELETE FROM Form WHERE FID=" + FID + " AND UID=" + UID);

            //删除aspx页、js文件、cs
            FileOption fo = new FileOption();
            string fileName_Head = fo.getUserServerPath("a.htm", 1, UID) + "\\f" + FID;
            fo.delFile(fileName_Head + ".cs");
            fo.delFile(fileName_Head + ".js");
            fo.delFile(fileName_Head + ".aspx");
            return "ok";
        }
        /// <summary>
        /// 删除普通状态下的问卷
        /// </summary>
        /// <param name="sFIDStr">ID组成的字符串</param>
        /// <returns>执行结果</returns>
        public int delNormalForm(string sFIDStr, int UID)
        {
            //只允许逗号分隔的数字ID
            if (string.IsNullOrEmpty(sFIDStr) || !Regex.IsMatch(sFIDStr, @"^\s*\d+(\s*,\s*\d+)*\s*$"))
                return 0;
            // The pattern above admits only digits separated by commas with optional spaces, for
            // example "3, 7,12", before the list is placed inside IN(...). Empty or non-matching
            // input returns 0 without touching the database. Rows with EditStatus 2 are excluded,
            // so generated forms are left for delForm.
            return SqlHelper.ExecuteSql("DELETE FROM Form WHERE UID=" + UID + " AND FID IN(" + sFIDStr + ") AND EditStatus<>2");
        }
        #endregion

        #region 授权一次性密码
        /// <summary>
        /// 创建一个一次性密码
        /// </summary>
        /// <param name="iLength">字符长度</param>
        /// <returns></returns>
        public string createOneOncePSW(int iLength)
        {
            // A GUID string without hyphens has 32 lowercase hex characters, so iLength must be
            // between 0 and 32, or Substring throws ArgumentOutOfRangeException. For example,
            // iLength 10 keeps the first ten hex digits. Every character is a letter or a digit,
            // which matches what checkOncePSW accepts.
            Guid vGUID = Guid.NewGuid();
            return vGUID.ToString().Replace("-", "").Substring(0, iLength);
        }
        /// <summary>
        /// 创建多个一次性密码
        /// </summary>
        /// <param name="iLength">字符长度</param>
        /// <param name="iNum">数量</param>
        /// <param name="sPrefix">前缀</param>
        /// <returns>一次性密码组成的数组</returns>
        public string[] createMultiOncePSW(int iLength,int iNum,string sPrefix)
        {
            // Each entry is sPrefix followed by iLength hex digits, so prefix "a" with length 10
            // gives 11-character passwords. iNum 0 yields an empty array, and a negative iNum
            // makes the array allocation throw. The same length limit of 32 applies as in
            // createOneOncePSW.
            string[] sPSW = new string[iNum];
            for (int i = 0; i < iNum; i++)
            { 
                Guid vGUID = Guid.NewGuid();
                sPSW[i] = sPrefix + vGUID.ToString().Replace("-", "").Substring(0, iLength);
            }
            return sPSW;
        }
        /// <summary>
        /// 对一次性密码功能的操作汇总,可支持批量(事务)
        /// </summary>
        /// <param name="sAction">操作名称</param>
        /// <param name="PSWLimit">密码长度</param>
        /// <param name="iPSWNum">创建数量(若操作为重置或使用则不用理会)</param>
        /// <param name="FID">问卷ID</param>
        /// <returns>执行结果</returns>
        public string doOncePSW(string sAction, int PSWLimit, int iPSWNum, int FID, int UID)
        {
            string returnData = "";
            // The action is matched by exact, case-sensitive string. An unknown action runs no
            // statement and returns "".
            switch (sAction)
            { 
                case "Clear":
                    SqlHelper.ExecuteSql("DELETE FROM OncePSW WHERE FID=" + FID + " AND UID=" + UID);
                    returnData = "ClearComplete";
                    break;
                case "Create":
                    // Create does not use PSWLimit. It always requests 10 hex digits with prefix
                    // "a", so every stored password is 11 characters long, for example
                    // "a3f9c0b1d2e".
                    string[] sPSW = createMultiOncePSW(10, iPSWNum, "a");
                    string sql = "";
                    // The INSERT statements are concatenated and sent every 20 rows. For 45
                    // passwords the batch goes out when i is 19 and again when i is 39 (20 rows
                    // each), and the remaining 5 are sent after the loop. iPSWNum 0 sends nothing.
                    for (int i = 0; i < iPSWNum;i++ )
                    {
                        sql += "INSERT INTO OncePSW(PSW,UID,FID) VALUES('" + sPSW[i] + "'," + UID + "," + FID + ") ";
                        if ((i + 1) % 20 == 0)
                        {
                            SqlHelper.ExecuteSql(sql);
                            sql = "";
                        }
                    }
                    // This sends the last partial batch. When iPSWNum is an exact multiple of 20,
                    // sql is already empty here and no extra call is made.
                    if (sql != "")
                        SqlHelper.ExecuteSql(sql);
                    returnData = "CreateComplete";
                    break;
                case "Reset":
                    // UseStatus 0 means available and 1 means used, as getOncePSWList labels them.
                    // Reset frees every used password of the form, and Use marks every free one as
                    // used. Both act on all rows of that FID and UID together.
                    SqlHelper.ExecuteSql("UPDATE  OncePSW SET UseStatus=0  WHERE FID=" + FID + " AND UID=" + UID + " AND UseStatus=1");
                    returnData = "ResetComplete";
                    break;
                case "Use":
                    SqlHelper.ExecuteSql("UPDATE  OncePSW SET UseStatus=1  WHERE FID=" + FID + " AND UID=" + UID + " AND UseStatus=0");
                    returnData = "UseComplete";
                    break;
                case "GetNum"://获取密码的使用情况
                    // GetNum returns the two counts as "unused|used", for example "37|3" for 37
                    // free and 3 used passwords.
                    returnData = SqlHelper.GetSingle("SELECT COUNT(0) FROM OncePSW  WHERE FID=" + FID + " AND UID=" + UID + " AND UseStatus=0").ToString() + "|" +
                                SqlHelper.GetSingle("SELECT COUNT(0) FROM OncePSW  WHERE FID=" + FID + " AND UID=" + UID + " AND UseStatus=1").ToString();
                    break;
            }
            return returnData;
        }
        /// <summary>
        /// 检查提交的一次性密码是否符合
        /// </summary>
        /// <param name="sSubmitOncePSW"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        public bool checkOncePSW(string sSubmitOncePSW, int FID)
        {
            // The pattern matches any character that is not an ASCII letter or digit. Such input
            // is rejected before it is placed inside the quoted SQL literal. A null argument makes
            // IsMatch throw ArgumentNullException.
            Regex reg = new Regex(@"[^0-9a-zA-Z]{1,}");
            if (reg.IsMatch(sSubmitOncePSW))
                return false;
            // Only unused passwords (UseStatus 0) of this form count, and UID is not part of the
            // lookup. The check does not consume the password. checkFormPara_Back marks it used
            // after its own second check.
            if (Convert.ToInt32(SqlHelper.GetSingle("SELECT COUNT(0) FROM OncePSW WHERE FID=" + FID + " AND PSW='" + sSubmitOncePSW + "' AND UseStatus=0")) <= 0)
                return false;
            return true;
        }
        /// <summary>
        /// 获取一次性密码列表( 表格形式,固定宽度 )
        /// </summary>
        /// <param name="UID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string getOncePSWList(int UID, int FID, int iNum)
        {
            // iNum 0 leaves out the TOP clause and lists every password of the form. Any positive
            // iNum lists only that many rows.
            DataTable dt = SqlHelper.Query("SELECT " + (iNum == 0 ? "" : " TOP " + iNum) + " PSW,UseStatus FROM OncePSW WHERE FID=" + FID + " AND UID=" + UID).Tables[0];
            StringBuilder sbTable = new StringBuilder();
            sbTable.Append("<table><tr><td>密码</td><td>状态</td></tr>");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Column 1 equal to "0" is shown as available. Any other value, including 1, is
                // shown as occupied.
                sbTable.Append("<tr><td>" + dt.Rows[i][0].ToString() + "</td><td>" + (dt.Rows[i][1].ToString() == "0" ? "可用" : "占用") + "</td></tr>");
            }
            sbTable.Append("</table>");
            return sbTable.ToString();
        }
        #endregion

        #region 问卷访问参数检查相关(以系统当前时间为准)
        /// <summary>
        ///  对问卷通用的参数进行相应检查
        /// </summary>
        /// <param name="al"></param>
        /// <param name="sPath"></param>
        /// <param name="fid"></param>
        public void checkFormPara_Share(ArrayList al,string sPath,int fid)
        { 
            //解析
            if (al == null)
            {
                // Redirect with one argument ends the response itself, and in classic ASP.NET this
                // stops the request by throwing ThreadAbortException. No later line runs after a
                // failed check, so the al[2] access below is not reached when al is null.
                HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=101");
                HttpContext.Current.Response.End();
            }
            // The list is read by position: al[0] is the edit status, al[1] the publish status,
            // al[2] the '|'-separated flags and al[4] the stored answer count. The flags are used
            // in pairs of a switch and a value: s[15]/s[16] for the start time and s[17]/s[18] for
            // the end time.
            string[] s = al[2].ToString().Split('|');
            //编辑状态
            if (al[0].ToString() != "2")
            {
                // Only a generated form, with edit status "2", may be answered. Any other edit
                // status stops with code 102.
                HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=102");
                HttpContext.Current.Response.End();
            }
            //发布状态
            if (al[1].ToString() == "0")
            {
                // A publish status of "0" stops with code 103. Every other value, not only "1",
                // passes.
                HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=103");
                HttpContext.Current.Response.End();
            }
            //回答总数量
            // s[0]=="1" turns the total-answer limit on, and s[1] is the limit. Example: a limit
            // of 100 with 100 answers already stored redirects with code 108.
            if (s[0] == "1")
            { 
                if (Convert.ToInt32(s[1]) <= Convert.ToInt32(al[4]))//未达正常上限
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=108");
                    HttpContext.Current.Response.End();
                }
            }

            //生效时间
            if (s[15] == "1")
            {
                // The start time text is parsed with Convert.ToDateTime under the current culture,
                // and unparsable text throws. A request made before that moment is sent to code
                // 104.
                DateTime vDebut = Convert.ToDateTime(s[16]);
                if (DateTime.Compare(DateTime.Now, vDebut) < 0)
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=104");
                    HttpContext.Current.Response.End();
                }
            }
            //失效时间
            if (s[17] == "1")
            {
                // A request made after the end time is sent to code 105. A request made at exactly
                // the start or end moment passes both checks, because Compare returns 0.
                DateTime vFin = Convert.ToDateTime(s[18]);
                if (DateTime.Compare(DateTime.Now, vFin) > 0)
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=105");
                    HttpContext.Current.Response.End();
                }                
            }
        }
        /// <summary>
        /// 对进入的参数进行相应检查
        /// </summary>
        /// <param name="al"></param>
        /// <param name="sFormCode"></param>
        /// <param name="sPath"></param>
        /// <param name="fid"></param>
        /// <param name="isFrontCheck"></param>
        public void checkFormPara_Front(ArrayList al, string sFormCode, string sPath, int fid,bool isFrontCheck, string sIP)
        {
            //通用
            checkFormPara_Share(al, sPath, fid);//解析
            string[] s = al[2].ToString().Split('|');

            //访问者IP地域
            if (s[32] == "1" && sIP.IndexOf(s[33]) < 0)//exists
            {
                HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=119");
                HttpContext.Current.Response.End();
            }
            //限定访问者IP地址
            if (s[12] == "1")
            {
                // When s[12] is "1", an IP that already has a stored answer row in the form's
                // table is refused with code 122. The IP is passed as a parameter, and a null IP
                // becomes DBNull.
                OleDbParameter[] ipParams = new OleDbParameter[] { new OleDbParameter("@IP", (object)sIP ?? DBNull.Value) };
                if (SqlHelper.Query("SELECT COUNT(1) FROM Z" + fid + " WHERE IP=@IP", ipParams).Tables[0].Rows[0][0].ToString() != "0")//exists
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=122");
                    HttpContext.Current.Response.End();
                }
            }
            //是否需要验证填答密码
            string psw;
            string sCookieCheckCode;
            string sPostedCheckCode;
            // Form-password branch. The current URL is saved in the "fronturl" cookie before any
            // redirect. The query value t=f sends the visitor to the form-password page, and the
            // one-time password branch below uses t=o instead.
            if (s[4] == "1")
            {
                //????Cookie中记住问卷的URL,因为对百分比调查,转向到问卷URL,经过中间页  
                tools.responseCookies("fronturl", HttpContext.Current.Request.Url.ToString());

                //判断单次上传是否错误，当有错误的时候，密码除外保持其他信息
                if (HttpContext.Current.Request.Cookies["CheckCode"] == null)
                {
                    // A missing CheckCode cookie is treated as a first visit. The failure counter
                    // cookie is set to "0" before the visitor is sent to the password page.
                    tools.responseCookies("FormPSWRepeatTest", "0");
                    HttpContext.Current.Response.Redirect(sPath + "FrontAction.aspx?t=f");
                    HttpContext.Current.Response.End();
                }
                sCookieCheckCode = HttpContext.Current.Request.Cookies["CheckCode"].Value.ToString();
                sPostedCheckCode = HttpContext.Current.Request.Form["CheckCode"];
                // The typed password comes from the FormPSW field, and the verification code comes
                // from the CheckCode field.
                psw = HttpContext.Current.Request.Form["FormPSW"];
                if (string.IsNullOrEmpty(psw) || string.IsNullOrEmpty(sPostedCheckCode))
                {
                     // Only a field that is entirely absent (null) resets the counter. An empty
                     // string keeps the count. The redirect carries both submitted values after m=
                     // as password:code.
                     if (psw == null)
                          tools.responseCookies("FormPSWRepeatTest", "0");
                    HttpContext.Current.Response.Redirect(sPath + "FrontAction.aspx?t=f&m=" + psw + ":" + sPostedCheckCode);
                    HttpContext.Current.Response.End();
                }

                //连续错误密码3次，以后确保封
                string sFormPSWRepeatTest = HttpContext.Current.Request.Cookies["FormPSWRepeatTest"].Value.ToString();
                // An empty counter or an empty CheckCode cookie value cannot be evaluated, so it
                // ends with code 111 instead of returning to the form.
                if (string.IsNullOrEmpty(sFormPSWRepeatTest) || string.IsNullOrEmpty(sCookieCheckCode))
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=111");
                    HttpContext.Current.Response.End();
                }
                // The posted code must equal the cookie code exactly. On a mismatch both codes
                // travel in the i= value after m=ce.
                if (sPostedCheckCode != sCookieCheckCode)
                {
                    HttpContext.Current.Response.Redirect(sPath + "FrontAction.aspx?t=f&m=ce&i=" + sCookieCheckCode + ":" + sPostedCheckCode);
                    HttpContext.Current.Response.End();
                }
                // The counter grows only on a wrong password (see below) and is checked before the
                // password is compared. Starting from "0", four wrong passwords raise it to 4, and
                // the fifth submission is blocked with code 112 whatever password it carries.
                if (Convert.ToInt32(sFormPSWRepeatTest) >= 4)
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=112");
                    HttpContext.Current.Response.End();
                }
                    
                //对密码正确性进行判断
                if (psw != s[5])
                {
                    // The password must equal s[5] exactly, with case counting. A wrong one adds 1
                    // to the counter cookie, so "2" becomes "3". A correct one leaves the counter
                    // unchanged and lets the checks continue.
                    tools.responseCookies("FormPSWRepeatTest", Convert.ToString(Convert.ToInt32(sFormPSWRepeatTest) + 1));
                    HttpContext.Current.Response.Redirect(sPath + "FrontAction.aspx?t=f&m=fe&n=");
                    HttpContext.Current.Response.End();
                }                

                
            }
            //是否需要填写一次性密码
            if (s[6] == "1")
            {
                //????Cookie中记住问卷的URL,因为对百分比调查,转向到问卷URL
                tools.responseCookies("fronturl", HttpContext.Current.Request.Url.ToString());

                //判断单次上传是否错误，当有错误的时候，密码除外保持其他信息
                if (HttpContext.Current.Request.Cookies["CheckCode"] == null)
                {
                    // This is the same first-visit handling as the form password, but with its own
                    // counter cookie, OncePSWRepeatTest, and t=o.
                    tools.responseCookies("OncePSWRepeatTest", "0");
                    HttpContext.Current.Response.Redirect(sPath + "FrontAction.aspx?t=o");
                    HttpContext.Current.Response.End(); ;
                }
                sCookieCheckCode = HttpContext.Current.Request.Cookies["CheckCode"].Value.ToString();
                sPostedCheckCode = HttpContext.Current.Request.Form["CheckCode"];
                // In this branch the posted code is compared before the counter cookie is read,
                // which is the reverse of the form-password branch.
                psw = HttpContext.Current.Request.Form["OncePSW"];
                if (string.IsNullOrEmpty(psw) || string.IsNullOrEmpty(sPostedCheckCode))
                {
                    if (psw == null)
                        tools.responseCookies("OncePSWRepeatTest", "0");
                    HttpContext.Current.Response.Redirect(sPath + "FrontAction.aspx?t=o&m=");
                    HttpContext.Current.Response.End();
                }
                if (sPostedCheckCode != sCookieCheckCode)
                {
                    HttpContext.Current.Response.Redirect(sPath + "FrontAction.aspx?t=o&m=ce");
                    HttpContext.Current.Response.End();
                }

                //连续错误密码3次，以后确保封
                string sOncePSWRepeatTest = HttpContext.Current.Request.Cookies["OncePSWRepeatTest"].Value.ToString();
                if (string.IsNullOrEmpty(sOncePSWRepeatTest) || string.IsNullOrEmpty(sCookieCheckCode))
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=111");
                    HttpContext.Current.Response.End();
                }

                //一次性密码，是否属于当前问卷，是否占用
                if (!checkOncePSW(psw, fid))
                {
                    // On failure the one-time counter is raised by 1. On success the password is
                    // stored in the "OncePSW" cookie, and checkFormPara_Back reads it from there,
                    // checks it again and marks it used.
                    tools.responseCookies("OncePSWRepeatTest", Convert.ToString(Convert.ToInt32(sOncePSWRepeatTest) + 1));
                    HttpContext.Current.Response.Redirect(sPath + "FrontAction.aspx?t=o&m=oe");
                    HttpContext.Current.Response.End();
                }                
                else
                    tools.responseCookies("OncePSW", psw);                
            }
            //指定受访对象   IP地益涉及数据库访问
            if (s[9] == "1" || s[13] == "1")
            {
                // The extension info is loaded only when assigned answerers (s[9]) or the IP area
                // (s[13]) is switched on. Entry 11 of the returned array holds the answerer list,
                // and entry 12 holds the IP-area setting.
                FileOption fo = new FileOption();
                string[] sExpand = fo.getExpandInfo(sFormCode);
                //指定受访对象
                if (s[9] == "1")
                {
                    // The user name comes from the GUUserName5 cookie and the department from the
                    // DID5 session value. An empty answerer list skips the check.
                    if (sExpand[11] != "" && !checkAssignAnswer(sExpand[11], tools.readCookies("GUUserName5"), HttpContext.Current.Session["DID5"].ToString()))
                    {
                        // This redirect has no sPath prefix, so error.aspx is resolved relative to
                        // the current page. As a one-argument Redirect, it ends the response
                        // anyway.
                        HttpContext.Current.Response.Redirect("error.aspx?code=114");
                    }                
                }
                //访问者IP地域设置(可能会涉及文本数据库访问)
                if (s[13] == "1" && sExpand[12] != "")
                {
                    // IPScreening receives the IP-area setting, the path of the IP data file and
                    // the caller's IP. No result from it is examined here.
                    IPScaner ieObj = new IPScaner();
                    // IP.dat is read from the Resources folder of the ZENTEREN server path (mode 3).
                    ieObj.IPScreening(sExpand[12], fo.getZENTERENServerPath("a.htm", 3) + "\\Resources\\IP.dat", sIP);
                }
            }
        }      
        /// <summary>
        /// 指定受访对象检查
        /// </summary>
        /// <param name="sAssignAnswer">问卷中保存的数据，与组织架构中显示的一致，需要做文本字符串处理</param>
        /// <param name="sGUUserName">当前登录用户名</param>
        /// <param name="sGUDep">当前登录用户的部门</param>
        /// <returns></returns>
        public bool checkAssignAnswer(string sAssignAnswer, string sGUUserName, string sGUDep)
        {
            //是否需要判断
            if (sAssignAnswer == "")
                return true;

            // The user name is lowercased for the comparison, and a null name throws here. An
            // empty sAssignAnswer has already returned true.
            sGUUserName = sGUUserName.ToLower();

            string WorB = sAssignAnswer.Substring(0, 1);//W为白名单,否则为黑名单（默认）
            bool isMatched = false;//是否匹配到
            // After the first letter, the entries are split on '|'. An entry matches when it
            // begins with sGUDep. For example, in "WSales/East|HR", department "Sales" matches the
            // first entry. An empty sGUDep matches every entry, because IndexOf("") is 0.
            string[] sOUA = sAssignAnswer.Substring(1).Split('|');
            string sFindUser = "";
            for (int i = 0; i < sOUA.Length; i++)
            {
                // sFindUser is "" when it reaches this test and is not changed before it, so the
                // else branch decides the outcome. The first entry that begins with the department
                // sets isMatched and stops the loop.
                if (sOUA[i].IndexOf(sGUDep)==0)//具有节点
                {
                    //有用户名，则判断用户名
                    if (sFindUser != "")
                    {
                        sFindUser = "," + sFindUser + ",";
                        if (sFindUser.ToLower().IndexOf("," + sGUUserName + ",") >= 0)
                        {
                            isMatched = true;
                            break;
                        }
                    }
                    else//无用户名，则任何用户名都可以
                    {
                        isMatched = true;
                        break;
                    }
                }
            }
            // With 'W' the match is the answer. Any other first letter inverts it. For example,
            // "BHR" rejects department "HR" and admits every department that no entry begins with.
            if (WorB.Equals("W"))
                return isMatched;
            else
                return !isMatched;
        }
        #endregion

        #region 问卷回答参数检查
        /// <summary>
        /// 通用检查(问卷参数通用检查,若由检查错误则直接转向) 
        /// </summary>
        /// <param name="al">显示问卷表头信息解析后内容</param>
        /// <param name="sPath">转向页面的URL</param>
        /// <param name="fid">所需检查问卷的ID</param>
        /// <param name="isFrontCheck">若不用前台检查则应用于提交作答文件(不进行CheckCode检查)</param>
        public int checkFormPara_Back(ArrayList al, string sFormCode, string sPath, int fid, bool isFrontCheck,bool isSubmitCheck,int MID)
        {
            // -1 is returned when scoring (s[10]) is off. Otherwise the method returns the total
            // from getAnswerPoint, which can be 0 or more.
            int rPoint = -1;
             //通用
            checkFormPara_Share(al, sPath, fid);//解析
            string[] s = al[2].ToString().Split('|');

            //验证码
            if (s[3] == "1")
            {
                //取验证码
                string code = HttpContext.Current.Request.Form["CheckCode"];
                // The verification check needs a non-empty CheckCode cookie (code 111), a
                // non-empty posted code (code 120), and the two must be equal (code 121), checked
                // in that order.
                string cookieCode = tools.readCookies("CheckCode");
                if (string.IsNullOrEmpty(cookieCode))
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=111");
                    HttpContext.Current.Response.End();
                }
                if (string.IsNullOrEmpty(code))//是否填答
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=120");
                    HttpContext.Current.Response.End();
                }
                if (code != cookieCode)//是否正确填答
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=121");
                    HttpContext.Current.Response.End();
                }
                // After a successful match the cookie is cleared. A second submission with the
                // same page therefore finds no cookie and stops with code 111.
                tools.clearSingleCookies("CheckCode");
            }
            //是否使用一次性密码
            if (s[6]=="1")
            {
                // The OncePSW cookie is the one checkFormPara_Front set after accepting the
                // password. Without it the submission ends with code 111.
                if (HttpContext.Current.Request.Cookies["OncePSW"] == null)
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=111");
                    HttpContext.Current.Response.End();
                }
                string sSubmitOncePSW = HttpContext.Current.Request.Cookies["OncePSW"].Value.ToString();
                // The password is checked again at submission. Another answer may have marked it
                // used after the form was shown, and in that case the submission gets code 113.
                if (!checkOncePSW(sSubmitOncePSW, fid))
                {
                    HttpContext.Current.Response.Redirect(sPath + "error.aspx?code=113");
                    HttpContext.Current.Response.End();
                }
                else//复核之后，将该密码置为已用
                {
                    // Only after this second check is the password marked used for this form and
                    // the cookie removed. A later submission then fails checkOncePSW.
                    SqlHelper.ExecuteSql("UPDATE OncePSW SET UseStatus=1 WHERE FID=" + fid + " AND PSW='" + sSubmitOncePSW + "'");
                    tools.clearSingleCookies("OncePSW");
                }
            }
            //问卷作答扩展--涉及数据库访问的检查,放在最后一次访问中
            if (s[26] == "1" || s[25] == "1" || s[10] == "1")//问卷配额控制、重复回答控制、作答评分/评级
            {
                // Quota (s[26]), repeat control (s[25]) and scoring (s[10]) read extension entries
                // 9, 10 and 6. The extension info is loaded once for all three.
                FileOption fo = new FileOption();
                string[] sExpand = fo.getExpandInfo(sFormCode);

                //问卷配额控制
                if (s[26] == "1" && !checkQuota(sExpand[9], fid))
                {
                    HttpContext.Current.Response.Redirect("error.aspx?code=116");
                    HttpContext.Current.Response.End();
                }
                //重复回答控制
                if (s[25] == "1")
                {
                    //返回值为0，不存在重复，返回值为非0,则不能作答
                    int rCheck = checkRepeatAnswer(sExpand[10], fid, MID);
                    // The return value is itself the error code (115, 138 or 139), so it goes
                    // straight into the redirect. 0 lets the submission continue.
                    if (rCheck != 0)
                    {
                        HttpContext.Current.Response.Redirect("error.aspx?code=" + rCheck);
                        HttpContext.Current.Response.End();
                    }
                    
                }
                //作答评分
                if (s[10] == "1")
                {
                    // Passing null makes getAnswerPoint read each scored answer from the posted
                    // "I" fields.
                    rPoint = getAnswerPoint(sExpand[6], null);
                }
            }
            return rPoint;
        }
        #endregion

        #region 编辑执行中的配额控制、重复性检查、答案评分/错误判断/答案引用、多选拒绝
        /// <summary>
        /// 检查当前回答是否属于重复性回答
        /// </summary>
        /// <param name="sCheckItem"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        public int checkRepeatAnswer(string sCheckItem,int FID,int MID)//有数据库访问，要少用
        {
            // An empty item list means no repeat control, and 0 is returned without a query.
            if (sCheckItem == "")
                return 0;
            int returnCode = 0;
            string[] sItem = sCheckItem.Split(',');
            // One condition per item is joined with " OR", so a stored row that shares any single
            // listed value counts as a repeat. For "3,5" the query ends as F3=@F3 OR F5=@F5, after
            // the trailing "OR" is cut off by Substring below.
            string sql = "SELECT TOP 1 GUID FROM Z" + FID + " WHERE        ";
            OleDbParameter[] prams = new OleDbParameter[sItem.Length];
            string sParamData = "";
            for (int i = 0; i < sItem.Length; i++)
            {
                if (sItem[i] != "GUID")
                {
                    sql = sql + "    F" + sItem[i] + "=@F" + sItem[i] + " OR";
                    sParamData = HttpContext.Current.Request.Form["I" + sItem[i]];
                    // OleDb parameters bind by position. The array is filled in the same loop and
                    // order as the placeholders, which keeps each value next to its field. A field
                    // that was not posted is compared with DBNull.
                    if (sParamData != null)
                        prams[i] = new OleDbParameter("@F" + sItem[i], sParamData);
                    else
                        prams[i] = new OleDbParameter("@F" + sItem[i], DBNull.Value);
                }
                else
                {
                    // The "GUID" item compares the row's GUID with MID. It requires MID > 0.
                    // Otherwise 139 is returned at once, before any query runs.
                    if (MID > 0)
                    {
                        sql = sql + "    GUID=@GUID OR";
                        prams[i] = new OleDbParameter("@GUID", MID);
                    }
                    else
                    {
                        return 139;//是修改状态，但因MID没有正确设置，返回给前台的状态码
                    }
                }       
            }
            DataTable dtRepeat = SqlHelper.Query(sql.Substring(0, sql.Length - 2), prams).Tables[0];
            // With MID > 0, 138 is returned only when the first returned GUID equals MID, and a
            // different row leaves 0. With MID 0, any returned row means a repeat and gives 115.
            if (dtRepeat.Rows.Count >= 1)
            {
                if (MID > 0)//修改状态(不用前台检查)
                {
                    if (dtRepeat.Rows[0][0].ToString() == MID.ToString())
                    {
                        returnCode = 138;//修改状态下存在一致的，返回给前台的状态码
                    }
                }
                else//回答状态
                {
                    returnCode = 115;//回答状态下存在重复,返回给前台的状态码
                }
            }
            return returnCode;        
        }
        /// <summary>
        /// 检查是否符合配额控制（配额控制有数据库访问）
        /// </summary>
        /// <param name="sQuota">Form表Expand字段Quota节点里面的数据</param>
        /// <param name="FID">当前问卷ID</param>
        /// <returns>true答题设置，false不符合</returns>
        public bool checkQuota(string sQuota,int FID)
        {
            //判断层是否为空
            if (sQuota == "")
                return true;
            //前台数据处理
            XmlDocument xmlDoc = new XmlDocument();
            // The stored fragment may hold several layer elements, so it is wrapped in one <Top>
            // root to form a single document. Each layer carries QuotaNum and Relation, and each
            // child item carries IT, relation, value and iid.
            xmlDoc.LoadXml("<Top>" + sQuota + "</Top>");
            XmlNodeList xmlNodeList = xmlDoc.ChildNodes[0].ChildNodes;

            XmlNodeList xmlNodeChild;
            XmlElement x;
            //层间关系 itemIn 同题组关系 将哪些项目属于这个目标问卷作答的题项
            string itemOut = "";

            string itemIn = "";
            int myQuotaNum = 0;
            int myIT = 0;
            //被检查的问卷题
            string sFieldName = "";
            string relation = "";
            string examvalue = "";
            int i, j, k;

            //比较用
            string myexamvalue = "";
            //结果判断
            bool bResul = false;
            //存储结果
            ArrayList alResule = new ArrayList();


            for (i = 0; i < xmlNodeList.Count;i++ )//检查每层
            {
                xmlNodeChild = xmlNodeList[i].ChildNodes;
                x = (XmlElement)xmlNodeList[i];
                myQuotaNum = Convert.ToInt32(x.GetAttribute("QuotaNum"));//达标量
                // A layer Relation of "1" joins its met conditions with OR. Any other value joins
                // them with AND. The joiner is also appended after every condition and cut off
                // before the query.
                itemIn = x.GetAttribute("Relation") == "1" ? " OR " : " AND ";//题间关系

                for (j = 0; j < xmlNodeChild.Count; j++)//判断层中每项
                {
                    // The current answer is compared in memory. Each met condition appends a SQL
                    // predicate and records "1", and each unmet one records "0" and appends
                    // nothing. The count query therefore covers only the conditions this answer
                    // meets.
                    bResul = true;
                    x = (XmlElement)xmlNodeChild[j];
                    myIT = Convert.ToInt32(x.GetAttribute("IT"));
                    relation = x.GetAttribute("relation");
                    examvalue = x.GetAttribute("value");
                    sFieldName = "F" + x.GetAttribute("iid");
                    myexamvalue = HttpContext.Current.Request.Form["I" + x.GetAttribute("iid")];
                    // A missing answer is treated as "", which meets none of the numeric relations 4
                    // to 7.
                    if (string.IsNullOrEmpty(myexamvalue))
                        myexamvalue = "";

                    switch (myIT)
                    {
                        // Types 3 and 7 add neither a predicate nor a result, so they do not
                        // affect the layer.
                        case 3:
                        case 7:
                            break;
                        case 1://单选
                            // For type 1, relations "0" and "1" test equality and inequality, and
                            // "2" and "3" test whether the answer contains the value as a
                            // substring. The matching SQL uses =, <>, LIKE '%v%' and NOT LIKE.
                            switch (relation)
                            {
                                case "0":
                                    if (myexamvalue == examvalue)
                                    {
                                        itemOut += " (" + sFieldName + "='" + examvalue + "') " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "1":
                                    if (myexamvalue != examvalue)
                                    {
                                        itemOut += " (" + sFieldName + "<>'" + examvalue + "') " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "2":
                                    if (myexamvalue.IndexOf(examvalue) >= 0)
                                    {
                                        itemOut += " (" + sFieldName + " LIKE '%" + examvalue + "%') " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "3":
                                    if (myexamvalue.IndexOf(examvalue) < 0)
                                    {
                                        itemOut += " (" + sFieldName + " NOT LIKE '%" + examvalue + "%') " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                            }
                            break;
                        case 2://填空
                        case 25:
                            switch (relation)
                            {
                                case "0":
                                    if (myexamvalue == examvalue)
                                    {
                                        itemOut += " (" + sFieldName + "='" + examvalue + "') " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "1":
                                    if (myexamvalue != examvalue)
                                    {
                                        itemOut += " (" + sFieldName + "<>'" + examvalue + "') " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "4":
                                    // The numeric relations parse both sides with
                                    // Convert.ToDecimal, and non-numeric text throws
                                    // FormatException. For example, value "18", answer "20" and
                                    // relation "4" give the predicate (F5 > 18) for iid 5.
                                    if (myexamvalue != "" && Convert.ToDecimal(myexamvalue) > Convert.ToDecimal(examvalue))
                                    {
                                        itemOut += " (" + sFieldName + " > " + examvalue + ") " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break; 
                                case "5":
                                    if (myexamvalue != "" && Convert.ToDecimal(myexamvalue) >= Convert.ToDecimal(examvalue))
                                    {
                                        itemOut += " (" + sFieldName + " >= " + examvalue + ") " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break; 
                                case "6":
                                    if (myexamvalue != "" && Convert.ToDecimal(myexamvalue) < Convert.ToDecimal(examvalue))
                                    {
                                        itemOut += " (" + sFieldName + " < " + examvalue + ") " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break; 
                                case "7":
                                    if (myexamvalue != "" && Convert.ToDecimal(myexamvalue) <= Convert.ToDecimal(examvalue))
                                    {
                                        itemOut += " (" + sFieldName + " <= " + examvalue + ") " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break; 
                            }
                            break;
                        case 4://多选
                        case 5:
                        case 6:

                        case 11:
                        case 26:
                            switch (relation)
                            {
                                case "0":
                                    // Relations "0" and "1" accept only a single option value. A
                                    // comma in the setting redirects to code 117 or 118. An empty
                                    // value is written as 0 in the SQL.
                                    if (examvalue.IndexOf(',') >= 0)
                                    {
                                        HttpContext.Current.Response.Redirect("error.aspx?code=117");
                                        HttpContext.Current.Response.End();
                                    }
                                    if (myexamvalue == examvalue)
                                    {
                                        itemOut += " (" + sFieldName + "=" + (examvalue == "" ? "0" : examvalue) + ") " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "1":
                                    if (examvalue.IndexOf(',') >= 0)
                                    {
                                        HttpContext.Current.Response.Redirect("error.aspx?code=118");
                                        HttpContext.Current.Response.End();
                                    }
                                    if (myexamvalue != examvalue)
                                    {
                                        itemOut += " (" + sFieldName + "<>" + (examvalue == "" ? "0" : examvalue) + ") " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "8":
                                    // Both sides are wrapped in commas before the search. For
                                    // example, setting "1,3" and answer "3" give ",1,3,"
                                    // containing ",3,", so the condition is met and adds IN (1,3).
                                    myexamvalue = "," + myexamvalue + ",";
                                    if (Convert.ToString("," + examvalue + ",").IndexOf(myexamvalue) >= 0)
                                    {
                                        itemOut += " (" + sFieldName + " IN (" + (examvalue == "" ? "0" : examvalue) + ")) " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "9":
                                    myexamvalue = "," + myexamvalue + ",";
                                    if (Convert.ToString("," + examvalue + ",").IndexOf(myexamvalue) < 0)
                                    {
                                        itemOut += " (" + sFieldName + " NOT IN (" + (examvalue == "" ? "0" : examvalue) + ")) " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                            }
                            break;
                        case 8://矩阵单选
                        case 9://矩阵填空
                        case 10://矩阵多选
                        case 27://矩阵多项填空
                            switch (relation)
                            {
                                case "0":
                                    if (myexamvalue == examvalue)
                                    {
                                        itemOut += " (" + sFieldName + "='" + examvalue + "') " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "1":
                                    if (myexamvalue != examvalue)
                                    {
                                        itemOut += " (" + sFieldName + "<>'" + examvalue + "') " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "8":
                                    myexamvalue = "'" + myexamvalue + "'";
                                    // Replacing "," with ",|" turns the setting into '|' options
                                    // for getMultiGroup. "a,b" becomes options "a," and "b", and
                                    // the list becomes 'a','b','a,b'. The answer is quoted, so "b"
                                    // is found as 'b'.
                                    if (getMultiGroup(examvalue.Replace(",",",|")).IndexOf(myexamvalue) >= 0)
                                    {
                                        itemOut += " (" + sFieldName + " IN (" + getMultiGroup(examvalue.Replace(",", ",|")) + ")) " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                                case "9":
                                    myexamvalue = "'" + myexamvalue + "'";
                                    if (getMultiGroup(examvalue.Replace(",", ",|")).IndexOf(myexamvalue) < 0)
                                    {
                                        itemOut += " (" + sFieldName + " NOT IN (" + getMultiGroup(examvalue.Replace(",", ",|")) + ")) " + itemIn;
                                        alResule.Add("1");
                                    }
                                    else
                                        alResule.Add("0");
                                    break;
                            }
                            break;
                    }                    
                }
                ///层间作答关系判断bResult是否为假
                if (((XmlElement)xmlNodeList[i]).GetAttribute("Relation") == "0")
                {
                    // In an AND layer, a single recorded "0" clears bResul, so the count query
                    // runs only when every item's condition was met.
                    for (k = 0; k < alResule.Count; k++)
                    {
                        if (alResule[k].ToString() == "0")
                        {
                            bResul = false;
                            break;
                        }
                    }
                }
                else
                {
                    for (k = 0; k < alResule.Count; k++)
                    {
                        if (alResule[k].ToString() == "1")
                        {
                            bResul = true;
                            break;
                        }
                    }                
                }
                if (itemOut != "")
                {
                    if (bResul)
                    {
                        // The trailing joiner is removed and the conditions are bracketed after "0=0".
                        // Example with OR: "WHERE 0=0 AND ( (F3='a')  OR  (F4='b') )". The layer is
                        // full when the count reaches QuotaNum.
                        itemOut = "SELECT COUNT(1) FROM Z" + FID + " WHERE 0=0 AND (" + itemOut.Substring(0, itemOut.Length - itemIn.Length) + ")";
                        // The first value returned is the count of stored answers that meet the
                        // layer's conditions. Reaching QuotaNum fails the quota. For example, with
                        // QuotaNum 50, 50 matching rows return false.
                        ArrayList alData = SqlHelper.QueryData(itemOut);
                        if (Convert.ToInt32(alData[0]) >= myQuotaNum)
                        {
                            return false;
                        }
                    }
                }
                //每层次检查之后都需要清空
                itemOut = "";
                alResule.Clear();
                bResul = false;
            }
            // True is returned when no layer was full or no layer produced a query.
            return true;
        }
        /// <summary>
        /// 把字符串转换为多层次结果集(从前台检查直接引过来的代码)
        /// </summary>
        /// <param name="sOptionStr"></param>
        /// <returns></returns>
        public string getMultiGroup(string sOptionStr)
        {
            // An empty string yields "''", so IN ('') stays valid SQL.
            if (sOptionStr == "")
                return "''";
            //只适用于问卷中程序使用，调查显示
            string[] aOption = sOptionStr.Split('|');
            string sGroupList = "";
            Dictionary<string, int> dicOptionIndex=new Dictionary<string, int>();
            for (int i = 0; i < aOption.Length; i++)
            {
                // Options must be distinct, because Dictionary.Add throws ArgumentException on a
                // duplicate. Each option maps to its position so that combinations only extend to
                // later options.
                dicOptionIndex.Add(aOption[i], i);
                sGroupList = sGroupList + aOption[i] + ";";
            }
            // Single options come first and then every longer combination. Trace for "a,|b":
            // "a,;b;" plus "a,b;", and ",;" becomes ";", giving 'a','b','a,b'.
            sGroupList = sGroupList + getMultiGroup(dicOptionIndex, "", aOption);
            sGroupList = sGroupList.Replace(",;", ";");
            sGroupList = sGroupList.Substring(0, sGroupList.Length - 1);
            sGroupList = "'" + sGroupList.Replace(";", "','") + "'";
            return sGroupList;
        }
        /// <summary>
        /// 递归多层次结果集(从前台检查直接引过来的代码)
        /// </summary>
        /// <param name="dicGroup"></param>
        /// <param name="sResult"></param>
        /// <param name="aOption"></param>
        /// <returns></returns>
        public string getMultiGroup(Dictionary<string, int> dicGroup, string sResult, string[] aOption)
        {
            // Each key is extended by every option after its last index, so combinations keep the
            // input order and never repeat. For n options the list grows to 2^n - 1 entries, for
            // example 7 for three options.
            Dictionary<string, int> dicNextGroup = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> kvGroup in dicGroup)
            {
                for (int i = kvGroup.Value + 1; i < aOption.Length; i++)
                {
                    sResult = sResult + kvGroup.Key + aOption[i] + ";";
                    dicNextGroup.Add(kvGroup.Key + aOption[i], i);
                }
            }
            // The recursion stops when no key can be extended further. Its depth equals the number
            // of options.
            if (dicNextGroup.Count > 0)
                sResult = getMultiGroup(dicNextGroup, sResult, aOption);
            return sResult;
        }
        /// <summary>
        /// 获取评分总数
        /// </summary>
        /// <param name="sAnswerAndPoint">Form表Expand字段AnswerAndPoint节点里的text数据</param>
        /// <param name="htAnswer">要比较的数据，val=name,name=id</param>
        /// <returns></returns>
        public int getAnswerPoint(string sAnswerAndPoint, Hashtable htAnswer)
        {
            //答案评分
            int FPV = 0;
            XmlDocument xmlDoc1 = new XmlDocument();
            // The fragment is wrapped in <Top>. Each child is a scored item with an id, and its
            // children hold answer texts with an rp point value.
            xmlDoc1.LoadXml("<Top>" + sAnswerAndPoint + "</Top>");
            XmlNodeList xmlNodeList1 = xmlDoc1.ChildNodes[0].ChildNodes;
            XmlNodeList xmlNodeChild1;
            XmlElement xmlElement1;
            int i;
            int j;
            //层次评分
            if (htAnswer == null)//获取答案
            {
                // Without supplied answers, each item's answer is read from the posted "I" + id
                // field. A repeated id throws on Hashtable.Add.
                htAnswer = new Hashtable();
                for (i = 0; i < xmlNodeList1.Count; i++)
                {
                    xmlElement1 = (XmlElement)xmlNodeList1[i];
                    htAnswer.Add(xmlElement1.GetAttribute("id"), HttpContext.Current.Request.Form["I" + xmlElement1.GetAttribute("id")]);
                }
            }
            for (i = 0; i < xmlNodeList1.Count; i++)
            {
                xmlNodeChild1 = xmlNodeList1[i].ChildNodes;
                // The loop stops one element early, so the last child of each item is not compared
                // here.
                for (j = 0; j < xmlNodeChild1.Count - 1; j++)
                {
                    xmlElement1 = (XmlElement)xmlNodeChild1[j];
                    // For each item, the first option whose text equals the answer adds its rp and
                    // ends that item. For example, matching options worth 5 and 3 on two items
                    // total 8. A missing answer is compared as "".
                    if (Convert.ToString(htAnswer[((XmlElement)xmlNodeList1[i]).GetAttribute("id")]) == xmlElement1.InnerText)
                    {
                        FPV = FPV + Convert.ToInt32(xmlElement1.GetAttribute("rp"));
                        break;
                    }
                }
            }
            return FPV;
        }
        /// <summary>
        /// 单次检查评分(用于网页中作答题项检查中)
        /// </summary>
        /// <param name="sAnswerAndPoint">Form表Expand字段AnswerAndPoint节点里的text数据</param>
        /// <param name="xmlDoc">保存有数据的Xml对象,若为空则自动设置(若该回答引用了其他问题,此处必须给值,封装时考虑)</param>
        /// <param name="iid">指定题项的iid(不为空为单次检查)</param>
        /// <param name="value">指定题项的value(不为空为单次检查)</param>
        /// <returns></returns>
        public int getAnswerPoint_SingleItem(string sAnswerAndPoint, XmlDocument xmlDoc, string iid, string value)
        {
            //答案评分
            int FPV = 0;
            // A supplied xmlDoc is used as it is and sAnswerAndPoint is then ignored. It must have
            // the same single-root layout that the <Top> wrapper gives.
            if (xmlDoc == null)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml("<Top>" + sAnswerAndPoint + "</Top>");
            }
            XmlNodeList xmlNodeList1 = xmlDoc.ChildNodes[0].ChildNodes;
            XmlNodeList xmlNodeChild1;
            XmlElement xmlElement1;
            int i;
            int j;
            for (i = 0; i < xmlNodeList1.Count; i++)
            {
                //判断iid
                if (((XmlElement)xmlNodeList1[i]).GetAttribute("id") == iid)
                {
                    xmlNodeChild1 = xmlNodeList1[i].ChildNodes;
                    for (j = 0; j < xmlNodeChild1.Count - 1; j++)
                    {
                        xmlElement1 = (XmlElement)xmlNodeChild1[j];
                        //判断答案值
                        if (value == xmlElement1.InnerText)
                        {
                            FPV = Convert.ToInt32(xmlElement1.GetAttribute("rp"));
                            break;
                        }
                    }
                    break;
                }
            }
            return FPV;
        }
        #endregion
    }
}
