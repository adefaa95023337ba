/*
 * Builds, caches and serves answer statistics for one published form as XML. The constructor loads
 * the form row with EditStatus=2 (finding its UID when none is given), then loads stat{FID}.cs
 * from the user folder or builds that skeleton from the form XML through createStatXMLFile and
 * doItemNode. getStat counts the rows of Z{FID} into the skeleton when its DataVersion attribute
 * differs from the form's, and writes it back. Filtered statistics count only the matching rows
 * into a clone, and getStat_Filter_MD5 caches them per saved filter. delData removes answer rows
 * and bumps DataVersion so every cache is counted again; getRatingResult maps an answer's Point
 * onto rating bands.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using ZENTERENUnits;
using System.Xml;
using System.IO;
using System.Data.OleDb;
using System.Globalization;
namespace ZENTERENUnits
{
    public class FormStatistics : FileOption
    {
        #region 变量
        /// <summary>
        /// Exposes the shared statistics document that the constructor loads; getStat and
        /// getStat_Filter count into it, so replacing it changes what they read and write.
        /// </summary>
        public XmlDocument xmlDoc_
        {
            set
            {
                xmlDoc = value;
            }
            get
            {
                return xmlDoc;
            }
        }
        /// <summary>
        /// createStatXMLFile also uses this field as scratch to parse the form XML. The constructor
        /// then overwrites it with the document returned by loadStatXMLFile.
        /// </summary>
        private XmlDocument xmlDoc = new XmlDocument();
        private int FID;
        public int FormId
        {
            set
            {
                FID = value;
            }
            get
            {
                return FID;
            }
        }
        private int UID;
        public int UID_
        {
            set
            {
                UID = value;
            }
            get
            {
                return UID;
            }
        }
        private string sLastUpdateDate = "";
        private string sPoint = "";
        private string sFormName;
        private string sFormXML;
        private string sUserPath;
        /// <summary>
        /// DataNum is read from the Form row. DataVersion is -1 when that column is null, and it is
        /// compared as a string with the DataVersion attribute of a cached document to decide
        /// whether counting must run again.
        /// </summary>
        private int DataNum;
        private int DataVersion;
        public int DataNum_
        {
            set
            {
                DataNum = value;
            }
            get
            {
                return DataNum;
            }
        }
        private string sFormMemo = "";
        private string sSwitchValue = "";
        private string sUserName = "";
        private bool isHasForm;//表单是否存在
        public bool isHasForm_
        {
            set
            {
                isHasForm = value;
            }
            get
            {
                return isHasForm;
            }
        }
        /// <summary>
        /// Set only by the parameterized constructor and read-only from outside. On an instance
        /// made with the default constructor it stays false.
        /// </summary>
        private bool isStatSuccess;
        public bool isStatSuccess_
        {
            get
            {
                return isStatSuccess;
            }
        }
        public string sUserPath_
        {
            set
            {
                sUserPath = value;
            }
            get
            {
                return sUserPath;
            }
        }
        #endregion 变量

        /// <summary>
        /// Leaves every field at its default: isStatSuccess and isHasForm are false and sUserPath
        /// is null, so getRatingResult answers "Not Stat" on such an instance.
        /// </summary>
        public FormStatistics()
        {
        }
        //初始化
        public FormStatistics(int fid, int uid, int iPathDepth, bool isGetFormInfo)
        {
            // When this is false, construction stops before any database access, with isHasForm
            // false.
            isStatSuccess = ZENTERENApp.Normal;
            if (!isStatSuccess)
            {
                isHasForm = false;
                return;
            }
            FID = fid;
            object objUID;
            // A uid of 0 means the owner must be looked up: the first UID whose row for this FID
            // has EditStatus=2. A DBNull result ends construction with isHasForm false.
            if (uid == 0)
            {
                string sSQL = "SELECT TOP 1 UID FROM Form WHERE FID=" + FID.ToString() + " AND EditStatus=2";
                objUID = SqlHelper.GetSingle(sSQL);
                if (System.Convert.IsDBNull(objUID))
                {
                    isHasForm = false;
                    return;
                }
                else
                {
                    uid = System.Convert.ToInt32(objUID);
                }
            }
            UID = uid;
            // f{FID}.cs, stat{FID}.cs and stat{FID}_{n}.cs are all read and written under this
            // folder.
            sUserPath = getUserServerPath("a.htm", 1, UID);
            // Uses the same EditStatus=2 condition as the UID lookup, and joins UT to get the
            // author name that goes into the skeleton.
            DataTable dt = SqlHelper.Query("SELECT FormName,DataNum,DataVersion,FormXML,FormMemo,StartDate,EndDate,LastUpdateDate,Point,SwitchStatus,UT.UserName FROM Form F INNER JOIN UT ON F.UID=UT.UID WHERE F.FID=" + FID.ToString() + " AND F.UID=" + UID.ToString() + " AND EditStatus=2").Tables[0];
            if (dt.Rows.Count > 0)
            {
                isHasForm = true;
                sFormName = dt.Rows[0]["FormName"].ToString();
                sFormXML = dt.Rows[0]["FormXML"].ToString();
                DataNum = System.Convert.ToInt32(dt.Rows[0]["DataNum"]);
                DataVersion = System.Convert.IsDBNull(dt.Rows[0]["DataVersion"]) ? -1 : System.Convert.ToInt32(dt.Rows[0]["DataVersion"]);
                sLastUpdateDate = dt.Rows[0]["LastUpdateDate"].ToString();
                sFormMemo = dt.Rows[0]["FormMemo"].ToString();
                sSwitchValue = dt.Rows[0]["SwitchStatus"].ToString();
                sUserName = dt.Rows[0]["UserName"].ToString();
                // Must run after the fields above are set, because building a missing skeleton
                // reads sFormXML, sFormName and sUserName.
                xmlDoc = loadStatXMLFile(sUserPath + "\\stat" + FID.ToString() + ".cs");
            }
            else
            {
                isHasForm = false;
            }
        }
        /// <summary>
        /// 公用，sD1是sD2的现在可以和时间输出负数，但是按绝对值输出
        /// </summary>
        /// <param name="sD1"></param>
        /// <param name="sD2"></param>
        /// <returns></returns>
        public string statDateSub(string sD1, string sD2)
        {
            DateTime d1;
            DateTime d2;
            d1 = default(DateTime);
            d2 = default(DateTime);
            try
            {
                d1 = System.Convert.ToDateTime(sD1);
            }
            catch
            {
                return "";
            }
            try
            {
                d2 = System.Convert.ToDateTime(sD2);
            }
            catch
            {
                return "";
            }
            // If either string fails ToDateTime, the method has already returned "" instead of
            // throwing. ts.Days keeps whole days truncated toward zero, so 1 day 12 hours and
            // minus 1 day 12 hours both give "1".
            TimeSpan ts = d1 - d2;
            return System.Convert.ToString(Math.Abs(ts.Days));//按绝对值输出
        }
        /// <summary>
        /// When the file is missing, createStatXMLFile both writes it to sPath and returns the same
        /// text, so the file exists afterwards. A null XmlResolver keeps Load and LoadXml from
        /// fetching external resources.
        /// </summary>
        public XmlDocument loadStatXMLFile(string sPath)
        {
            XmlDocument xmlStat = new XmlDocument();
            xmlStat.XmlResolver = null;
            System.IO.FileInfo fiStat = new System.IO.FileInfo(sPath);
            if (!fiStat.Exists)//如果文件不存在
            {
                xmlStat.LoadXml(createStatXMLFile(sPath));
            }
            else
            {
                xmlStat.Load(sPath);
            }
            return xmlStat;
        }
        /// <summary>
        /// 仅仅生成大框架
        /// </summary>
        /// <param name="sFilePath"></param>
        public string createStatXMLFile(string sFilePath)
        {
            // Treats the form document's child node at index 1 as its root. That root's child 1 is
            // copied into M, and children 2 up to Count-4 are pages. Item nodes start at index 1
            // of each page. For example, with 8 root children j runs over 2, 3 and 4.
            StringBuilder sb = new StringBuilder();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(sFormXML);
            XmlNodeList plist = xmlDoc.ChildNodes[1].ChildNodes;
            XmlNodeList xlist;
            int i = 0;
            // DataVersion starts empty. DataVersion.ToString() of an int is never empty, so the
            // first getStat on a new skeleton always counts. SecurityElement.Escape escapes the
            // XML special characters in the name and author.
            sb.Append("<F FN=\"" + System.Security.SecurityElement.Escape(sFormName) + "\" DataNum=\"0\" Author=\"" + System.Security.SecurityElement.Escape(sUserName) + "\"  DataVersion=''>");
            for (int j = 2; j < plist.Count - 3; j++)//避开开头和结尾的几个
            {
                xlist = plist[j].ChildNodes;
                for (i = 1; i < xlist.Count; i++)
                {
                    // Clone is needed because doItemNode removes children and attributes, and
                    // doing that on the parsed form would change the loop's own lists.
                    sb.Append(doItemNode(xlist[i].Clone()).OuterXml);
                }
            }
            // The extra GUUserName item has IT 0, which no case in doStat handles, so it only gets
            // DataVersion stamped. FilterList starts empty; filtered copies later store their
            // filter MD5 there.
            string sStatXML = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + sb.ToString() + "<I IID=\"GUUserName\" IT=\"0\" IN=\"答卷用户名\"></I><FilterList></FilterList><M>" + plist[1].InnerXml + "</M></F>";
            createFile(sFilePath, sStatXML);
            return sStatXML;
        }
        /// <summary>
        /// 获取统计xml: the counts of all answers, kept in stat{FID}.cs and counted again when the
        /// survey's DataVersion has changed.
        /// </summary>
        /// <returns></returns>
        public XmlDocument getStat()
        {
            // A recount writes the file at once, so later instances load fresh counts. The
            // returned document is the shared xmlDoc, not a copy.
            if (xmlDoc.DocumentElement.GetAttribute("DataVersion") != DataVersion.ToString())
            {
                doStat(xmlDoc, "");
                createFile(sUserPath + "\\stat" + FID.ToString() + ".cs", xmlDoc.OuterXml);
            }
            return xmlDoc;
        }
        /// <summary>
        /// Resets every counter in place before doStat counts. O attributes become "0" and SI
        /// attributes become "". In both cases the first attribute of each node is left alone. The
        /// "0" matters because countOption parses N as an integer when adding sub-item counts, and
        /// doItemNode leaves it "".
        /// </summary>
        public XmlDocument clearStat(XmlDocument xml)
        {
            XmlNodeList xlist = xml.SelectNodes("F/I/OG/O");
            XmlElement xn;
            int iAttr = 0;
            int iNode = 0;
            StringBuilder sb = new StringBuilder();
            for (iNode = 0; iNode < xlist.Count; iNode++)
            {
                xn = (XmlElement)xlist[iNode];
                for (iAttr = 1; iAttr < xn.Attributes.Count; iAttr++)
                {
                    sb.Append(xn.Attributes[iAttr].Value = "0");
                }
            }
            xlist = xml.SelectNodes("F/I/SIG/SI");
            for (iNode = 0; iNode < xlist.Count; iNode++)
            {
                xn = (XmlElement)xlist[iNode];
                for (iAttr = 1; iAttr < xn.Attributes.Count; iAttr++)
                {
                    sb.Append(xn.Attributes[iAttr].Value = "");
                }
            }
            xlist = xml.SelectNodes("F/I");
            for (iNode = 0; iNode < xlist.Count; iNode++)
            {
                xn = (XmlElement)xlist[iNode];
                // Wrapping both sides in commas stops partial matches: IT "5" gives ",5,", which
                // is not a substring of ",2,25,". The six indexers expect the attributes
                // doItemNode creates for types 2 and 25; a missing one returns null and the
                // assignment throws.
                if (",2,25,".IndexOf("," + xn.GetAttribute("IT") + ",") >= 0)
                {
                    sb.Append(xn.Attributes["Avg"].Value = "");
                    sb.Append(xn.Attributes["Max"].Value = "");
                    sb.Append(xn.Attributes["Min"].Value = "");
                    sb.Append(xn.Attributes["Sum"].Value = "");
                    sb.Append(xn.Attributes["Var"].Value = "");
                    sb.Append(xn.Attributes["STDEV"].Value = "");
                }
            }
            return xml;
        }
        /// <summary>
        /// 获取item统计 for the saved filter with that MD5 in the published survey's FilterList;
        /// filter n is kept in stat{FID}_{n}.cs with its MD5 in FilterList. Unknown MD5: empty document.
        /// </summary>
        /// <param name="sFilter_MD5">例如sFilter_MD5="asdfasdfasdfasdf"</param>
        /// <returns></returns>
        public XmlDocument getStat_Filter_MD5(string sFilter_MD5)
        {
            // The position i of the matching filter in f{FID}.cs names its cache file. A cache is
            // used only when its DataVersion is current and its FilterList text equals the
            // requested MD5. The second check rejects a file written for a different filter that
            // used to sit at the same position.
            XmlDocument xmlDocA = new XmlDocument();
            xmlDocA.XmlResolver = null;
            xmlDocA.Load(sUserPath + "\\f" + FID.ToString() + ".cs");
            XmlNodeList xlist = xmlDocA.SelectSingleNode("F/Expand/PageFunction/FilterList").ChildNodes;
            for (int i = 0; i < xlist.Count; i++)
            {
                if (((XmlElement)xlist[i]).GetAttribute("MD5") == sFilter_MD5)
                {
                    string sPath = sUserPath + "\\stat" + FID.ToString() + "_" + i.ToString() + ".cs";
                    // sCondition is taken before xmlDocA is reused to load the cache file.
                    string sCondition = xlist[i].FirstChild.Value;
                    if (File.Exists(sPath))
                    {
                        xmlDocA.Load(sPath);
                        if (xmlDocA.DocumentElement.GetAttribute("DataVersion") == DataVersion.ToString() && xmlDocA.SelectSingleNode("F/FilterList").InnerText == sFilter_MD5)
                        {
                            return xmlDocA;
                        }
                    }
                    // A stale or missing cache is counted again, stamped with the MD5 and written
                    // back, so the next call with the same data version reads it from disk.
                    xmlDocA = getStat_Filter(sCondition);
                    xmlDocA.SelectSingleNode("F/FilterList").InnerText = sFilter_MD5;
                    createFile(sPath, xmlDocA.OuterXml);
                    return xmlDocA;
                }
            }
            // An unknown MD5 gives a document with no DocumentElement.
            return new XmlDocument();
        }
        /// <summary>
        /// 获取item统计 over the answers matching the condition (the form AnswerData.analyzeCondition
        /// reads); an empty condition counts all answers.
        /// </summary>
        /// <param name="sCondition">例如sCondition="0*3|4|1|0"</param>
        /// <returns></returns>
        public XmlDocument getStat_Filter(string sCondition)
        {
            // An empty condition returns a deep copy of getStat, which may recount and write
            // stat{FID}.cs first. Callers can then change the result without touching the shared
            // document.
            if (sCondition == "")
            {
                return (XmlDocument)getStat().CloneNode(true);
            }
            // The clone may hold stale counts, but doStat clears them before counting. Element [0]
            // of analyzeCondition is the FROM tail that doStat appends after Z{FID}.
            XmlDocument xmlStat = (XmlDocument)xmlDoc.CloneNode(true);
            doStat(xmlStat, AnswerData.analyzeCondition(sCondition, true)[0]);
            return xmlStat;
        }
        /// <summary>
        /// Clears the counters of xml and counts the rows of Z{FID} (sCondition: the FROM tail
        /// " AS Z ... WHERE ..." from analyzeCondition, "" for all rows) into it.
        /// </summary>
        private void doStat(XmlDocument xml, string sCondition)
        {
            // Clearing first keeps counts from adding up over calls and turns every N into "0",
            // which the sub-item sums below rely on.
            clearStat(xml);
            // With FID 7 and an empty condition, this runs SELECT Z.* FROM Z7 AS Z. Every column
            // named below must exist in the result, or the row indexer throws.
            DataTable dt = SqlHelper.Query("SELECT Z.* FROM Z" + FID.ToString() + (sCondition == "" ? " AS Z" : sCondition)).Tables[0];
            XmlNodeList xlist = xml.SelectNodes("F/I");
            XmlElement xe;
            XmlNodeList xlistOG;
            XmlNodeList xnSIG;
            XmlNodeList xnSOG;
            Dictionary<string, int> dic;
            string sIID;
            string sSIID;
            int i, j, k;
            for (i = 0; i < xlist.Count; i++)
            {
                xe = (XmlElement)xlist[i];
                sIID = xe.GetAttribute("IID");
                xlistOG = xe.SelectNodes("OG/O");
                xnSIG = xe.SelectNodes("SIG/SI");
                xnSOG = xe.SelectNodes("SOG/O");
                // IT picks the column layout. Single-column option types use F{IID}. Types 7, 15,
                // 19, 20 and 22 use one column F{SIID} per sub-item, and 18 and 24 one column
                // F{SIID}_{OID} per sub-item and sub-option pair. Types 2 and 25 are numeric in
                // F{IID}, and 21 is numeric per sub-item. Any other IT only gets DataVersion.
                switch (xe.GetAttribute("IT"))
                {
                    case "4":
                    case "5":
                    case "6":
                    case "8":
                    case "9":
                    case "10":
                    case "11":
                    case "26":
                    case "27":
                        countOption(dt, "F" + sIID, xlistOG, "N");
                        break;
                    // A row value "3:1,5:2" adds 1 to the keys "3", "3:1", "5" and "5:2". Option
                    // 3's N then counts rows that placed it anywhere, and its N1 counts rows that
                    // placed it first. k runs up to the option count including the blank option,
                    // matching doItemNode's N1..Nn.
                    case "12":
                        // N{k}: how often the option was put in position k.
                        dic = countOption(dt, "F" + sIID, xlistOG, "N");
                        for (j = 0; j < xlistOG.Count; j++)
                        {
                            for (k = 1; k <= xlistOG.Count; k++)
                            {
                                ((XmlElement)xlistOG[j]).SetAttribute("N" + k.ToString(), getNum(dic, ((XmlElement)xlistOG[j]).GetAttribute("OID") + ":" + k.ToString()).ToString());
                            }
                        }
                        break;
                    case "7":
                    case "15":
                    case "19":
                    case "20":
                    case "22":
                        for (j = 0; j < xnSIG.Count; j++)
                        {
                            sSIID = ((XmlElement)xnSIG[j]).GetAttribute("SIID");
                            // Each sub-item's counts go into N{SIID} and are also added to N. An
                            // option counted 3 times under one sub-item and 4 under another ends
                            // with N = 7.
                            countOption(dt, "F" + sSIID, xlistOG, "N" + sSIID);
                        }
                        break;
                    case "18":
                    case "24":
                        for (j = 0; j < xnSIG.Count; j++)
                        {
                            for (k = 0; k < xnSOG.Count; k++)
                            {
                                sSIID = ((XmlElement)xnSIG[j]).GetAttribute("SIID") + "_" + ((XmlElement)xnSOG[k]).GetAttribute("OID");
                                countOption(dt, "F" + sSIID, xlistOG, "N" + sSIID);
                            }
                        }
                        break;
                    case "2":
                    case "25":
                        countNumber(dt, "F" + sIID, xe);
                        break;
                    case "21":
                        for (j = 0; j < xnSIG.Count; j++)
                        {
                            countNumber(dt, "F" + ((XmlElement)xnSIG[j]).GetAttribute("SIID"), (XmlElement)xnSIG[j]);
                        }
                        break;
                }
                xe.SetAttribute("DataVersion", DataVersion.ToString());
            }
            // DataNum is the number of rows the query returned, so on a filtered copy it is the
            // filtered count.
            xml.DocumentElement.SetAttribute("DataNum", dt.Rows.Count.ToString());
            xml.DocumentElement.SetAttribute("DataVersion", DataVersion.ToString());
        }
        /// <summary>
        /// Counts column sColumn (an option ID, a comma list of them, or for type 12 a list of
        /// option:position) into attribute sName of each option, the blank option taking the rows
        /// with no value; a sub-item's count is also added to N. Returns the counts by key.
        /// </summary>
        private Dictionary<string, int> countOption(DataTable dt, string sColumn, XmlNodeList xlistOG, string sName)
        {
            // An empty value is counted under key "", which matches the blank option doItemNode
            // added with OID "". Splitting "" gives one empty part, which is skipped, so such a
            // row is counted once. A multi-choice value "2,4" adds 1 to both "2" and "4", so
            // option counts can add up to more than the number of rows.
            Dictionary<string, int> dic = new Dictionary<string, int>();
            string sValue;
            int iNum;
            XmlElement xe;
            foreach (DataRow dr in dt.Rows)
            {
                sValue = dr[sColumn].ToString();
                if (sValue == "")
                {
                    addNum(dic, "");
                }
                foreach (string sPart in sValue.Split(','))
                {
                    if (sPart != "")
                    {
                        addNum(dic, sPart.Split(':')[0]);
                        // Only parts with a colon after their first character also get the full
                        // option:position key that type 12 reads.
                        if (sPart.IndexOf(':') > 0)
                        {
                            addNum(dic, sPart);
                        }
                    }
                }
            }
            for (int i = 0; i < xlistOG.Count; i++)
            {
                xe = (XmlElement)xlistOG[i];
                iNum = getNum(dic, xe.GetAttribute("OID"));
                xe.SetAttribute(sName, iNum.ToString());
                if (sName != "N")
                {
                    // N must already hold an integer string, which clearStat ensures; otherwise
                    // ToInt32 throws on "".
                    xe.SetAttribute("N", Convert.ToString(Convert.ToInt32(xe.GetAttribute("N")) + iNum));
                }
            }
            return dic;
        }
        private void addNum(Dictionary<string, int> dic, string sKey)
        {
            // getNum returns 0 for a missing key, so the first addNum stores 1.
            dic[sKey] = getNum(dic, sKey) + 1;
        }
        private int getNum(Dictionary<string, int> dic, string sKey)
        {
            int iNum;
            // TryGetValue sets iNum to 0 when the key is absent.
            dic.TryGetValue(sKey, out iNum);
            return iNum;
        }
        /// <summary>
        /// Sum, Avg, Max, Min, Var and STDEV (sample variance and deviation, as Jet's VAR and STDEV)
        /// of the filled values of column sColumn; left empty with no values (Var, STDEV below two).
        /// </summary>
        private void countNumber(DataTable dt, string sColumn, XmlElement xe)
        {
            // Empty cells are skipped. Other values are converted with the invariant culture, so a
            // non-numeric string throws FormatException. With no values the method returns early
            // and the attributes clearStat emptied stay "".
            List<double> list = new List<double>();
            foreach (DataRow dr in dt.Rows)
            {
                if (dr[sColumn].ToString() != "")
                {
                    list.Add(Convert.ToDouble(dr[sColumn], CultureInfo.InvariantCulture));
                }
            }
            if (list.Count == 0)
            {
                return;
            }
            double dSum = 0;
            double dMax = list[0];
            double dMin = list[0];
            double dVar = 0;
            foreach (double d in list)
            {
                dSum += d;
                dMax = Math.Max(dMax, d);
                dMin = Math.Min(dMin, d);
            }
            // With values 2, 4 and 6: Sum 12, Avg 4, squared deviations 4+0+4=8, Var 8/(3-1)=4,
            // STDEV 2.
            double dAvg = dSum / list.Count;
            foreach (double d in list)
            {
                dVar += (d - dAvg) * (d - dAvg);
            }
            xe.SetAttribute("Sum", Convert.ToString(dSum, CultureInfo.InvariantCulture));
            xe.SetAttribute("Avg", Convert.ToString(dAvg, CultureInfo.InvariantCulture));
            xe.SetAttribute("Max", Convert.ToString(dMax, CultureInfo.InvariantCulture));
            xe.SetAttribute("Min", Convert.ToString(dMin, CultureInfo.InvariantCulture));
            // Dividing by Count-1 needs at least two values. With one value Var and STDEV stay
            // empty while Sum, Avg, Max and Min are set.
            if (list.Count > 1)
            {
                dVar = dVar / (list.Count - 1);
                xe.SetAttribute("Var", Convert.ToString(dVar, CultureInfo.InvariantCulture));
                xe.SetAttribute("STDEV", Convert.ToString(Math.Sqrt(dVar), CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// 过滤后的指定item统计
        /// </summary>
        /// <param name="sTargetIIDStr">target=1001;1002;1008</param>
        /// <returns></returns>
        public XmlDocument getStat(string sTargetIIDStr)
        {
            return xmlDoc;
        }
        /// <summary>
        /// Turns one cloned form item into its statistics skeleton with empty placeholders. The
        /// node must have at least three children, which are dropped first, plus OG, SIG and SOG
        /// children, or the node access below throws.
        /// </summary>
        public XmlElement doItemNode(XmlNode xn)
        {
            XmlNode xnx;
            XmlElement xe;
            int iType = System.Convert.ToInt32(((XmlElement)xn).GetAttribute("IT"));
            xn.RemoveChild(xn.FirstChild);
            xn.RemoveChild(xn.FirstChild);
            xn.RemoveChild(xn.FirstChild);
            XmlNode xnOG = xn.SelectSingleNode("OG");
            XmlNodeList xnSIG = xn.SelectSingleNode("SIG").ChildNodes;
            XmlNodeList xnSOG = xn.SelectSingleNode("SOG").ChildNodes;
            int i = 0;
            XmlNodeList xlistOG = xnOG.ChildNodes;
            xnOG.Clone();
            int j = 0;
            int k = 0;
            string sSIID;
            string sOID;
            if (xlistOG.Count >= 1)
            {
                // The blank option copies the first option's attributes, with empty text and OID
                // "", so countOption can put rows with no answer under key "". It is added only
                // when the item has at least one option.
                xnx = xlistOG[0].Clone();
                xnx.InnerText = "";
                ((XmlElement)xnx).SetAttribute("OID", "");
                xnOG.AppendChild(xnx);
            }
            xlistOG = xnOG.ChildNodes;
            if (xlistOG.Count >= 1)
            {
                for (i = 0; i < xlistOG.Count; i++)
                {
                    xe = (XmlElement)xlistOG[i];
                    // Placeholder that clearStat later turns into "0" before counting.
                    xe.SetAttribute("N", "");
                }
            }
            // Names match the columns doStat reads: sub-item SIID "3" with sub-option OID "2"
            // gives N3_2 for column F3_2. Without sub-options each option gets N{SIID}.
            if (xnSIG.Count >= 1)
            {
                if (xnSOG.Count >= 1)
                {
                    for (i = 0; i < xnSIG.Count; i++)
                    {
                        sSIID = ((XmlElement)xnSIG[i]).GetAttribute("SIID");
                        for (j = 0; j < xnSOG.Count; j++)
                        {
                            sOID = ((XmlElement)xnSOG[j]).GetAttribute("OID");
                            for (k = 0; k < xlistOG.Count; k++)
                            {
                                ((XmlElement)xlistOG[k]).SetAttribute("N" + sSIID + "_" + sOID, "");
                            }
                        }
                    }
                }
                else
                {
                    for (i = 0; i < xnSIG.Count; i++)
                    {
                        xe = (XmlElement)xnSIG[i];
                        sSIID = xe.GetAttribute("SIID");
                        for (k = 0; k < xlistOG.Count; k++)
                        {
                            xe = (XmlElement)xlistOG[k];
                            xe.SetAttribute("N" + sSIID, "");
                        }
                    }
                }
            }
            // Type 2 and 25 items hold their numeric statistics on the item, type 21 on each SI.
            // Type 12 gets N1..Nn on each option, where n includes the blank option: 3 options
            // plus the blank one give N1 to N4.
            switch (iType)
            {
                case 2:
                case 25:
                    xe = (XmlElement)xn;
                    xe.SetAttribute("Sum", "");
                    xe.SetAttribute("Avg", "");
                    xe.SetAttribute("Max", "");
                    xe.SetAttribute("Min", "");
                    xe.SetAttribute("Var", "");
                    xe.SetAttribute("STDEV", "");
                    break;
                case 21:
                    for (i = 0; i < xnSIG.Count; i++)
                    {
                        xe = (XmlElement)xnSIG[i];
                        xe.SetAttribute("Sum", "");
                        xe.SetAttribute("Avg", "");
                        xe.SetAttribute("Max", "");
                        xe.SetAttribute("Min", "");
                        xe.SetAttribute("Var", "");
                        xe.SetAttribute("STDEV", "");
                    }
                    break;
                case 12:
                    for (i = 0; i < xlistOG.Count; i++)
                    {
                        xe = (XmlElement)xlistOG[i];
                        for (k = 1; k <= xlistOG.Count; k++)
                        {
                            xe.SetAttribute("N" + k.ToString(), "");
                        }
                    }
                    break;
            }
            // DataVersion starts empty like the root's. RemoveNamedItem does nothing when an
            // attribute is absent.
            xe = (XmlElement)xn;
            xe.SetAttribute("DataVersion", "");
            xe.Attributes.RemoveNamedItem("DF");
            xe.Attributes.RemoveNamedItem("BT");
            xe.Attributes.RemoveNamedItem("Order");
            xe.Attributes.RemoveNamedItem("Label");
            xe.Attributes.RemoveNamedItem("OIG");
            xe.Attributes.RemoveNamedItem("TS");
            return xe;
        }
        public int delData(int FID1, int UID1, int ID)
        {
            // Nothing is deleted unless checkFormAtUser passes; 0 is returned otherwise.
            if (tools.checkFormAtUser(FID1, UID1))
            {
                string sSQL = "DELETE FROM Z" + FID1.ToString() + " WHERE ID=" + ID.ToString();
                int iDeleted = SqlHelper.ExecuteSql(sSQL);
                // The count drops by the rows actually deleted; the version is bumped so cached
                // statistics are counted again.
                sSQL = "UPDATE Form SET DataNum=DataNum-" + iDeleted.ToString() + ",DataVersion=DataVersion+1 WHERE FID=" + FID1.ToString();
                SqlHelper.ExecuteSql(sSQL);
                return iDeleted;
            }
            else
            {
                return 0;
            }
        }
        public int delData(int FID1, int UID1, string ID)
        {
            if (tools.checkFormAtUser(FID1, UID1))
            {
                List<string> idList = new List<string>();
                // Only parts that parse as int go into the IN list: "3, x,5" becomes IN(3,5). A
                // null or all-invalid list returns 0 without running any SQL.
                foreach (string sPart in (ID ?? "").Split(','))
                {
                    int iId;
                    if (int.TryParse(sPart.Trim(), out iId))
                    {
                        idList.Add(iId.ToString());
                    }
                }
                if (idList.Count == 0)
                {
                    return 0;
                }
                string sSQL = "DELETE FROM Z" + FID1.ToString() + " WHERE ID IN(" + string.Join(",", idList.ToArray()) + ")";
                int iDeleted = SqlHelper.ExecuteSql(sSQL);
                // As in the single-ID overload, DataNum drops by the rows actually deleted and
                // DataVersion is bumped.
                sSQL = "UPDATE Form SET DataNum=DataNum-" + iDeleted.ToString() + ",DataVersion=DataVersion+1 WHERE FID=" + FID1.ToString();
                SqlHelper.ExecuteSql(sSQL);
                return iDeleted;
            }
            else
            {
                return 0;
            }
        }
        public void updateFilter(int iFilter, int UID1, int FID1, string aaa)
        {
            string sUserPath = getUserServerPath("a.htm", 1, UID1);
        }
        /// <summary>
        /// 取得考试题测试成绩统计，大于等于1为分数
        /// </summary>
        /// <param name="iDataID"></param>
        /// <returns></returns>
        public int getAnswerTestPoint(int iDataID, string sIIDStr)
        {
            int iPoint = 0;
            return iPoint;
        }
        /// <summary>
        /// 自动评级提示: the rating of answer iDataID from the published survey's Expand/Rating
        /// (child 0 heading, child 1 closing text, then one part per child whose children are
        /// score bands with Min and Max) and the answer's stored Point. Returns R with the heading,
        /// the closing text, and per part an element with Name, Point and the text of the band
        /// holding the Point (empty when none does, or the answer has no Point).
        /// </summary>
        /// <param name="iDataID"></param>
        /// <returns></returns>
        public string getRatingResult(int iDataID)
        {
            if (!isStatSuccess)
            {
                return "<R>" + "Not Stat" + "</R>";
            }
            if (!isHasForm)
            {
                return "<R>" + "Not Data" + "</R>";
            }
            XmlDocument xmlForm = new XmlDocument();
            xmlForm.XmlResolver = null;
            // The rating definition is read from f{FID}.cs, not from the statistics document.
            xmlForm.Load(sUserPath + "\\f" + FID.ToString() + ".cs");
            XmlNodeList xlist = xmlForm.SelectSingleNode("F/Expand/Rating").ChildNodes;
            // With no row for iDataID, sPointValue is "" and every part comes out with an empty
            // Point and no band text.
            DataTable dt = SqlHelper.Query("SELECT TOP 1 Point FROM Z" + FID.ToString() + " WHERE ID=@ID", new OleDbParameter[] { new OleDbParameter("@ID", iDataID) }).Tables[0];
            string sPointValue = dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : "";
            XmlDocument xmlR = new XmlDocument();
            XmlElement xeR = xmlR.CreateElement("R");
            xmlR.AppendChild(xeR);
            // ImportNode is required because the nodes belong to xmlForm, and AppendChild rejects
            // nodes from another document.
            xeR.AppendChild(xmlR.ImportNode(xlist[0], true));
            xeR.AppendChild(xmlR.ImportNode(xlist[1], true));
            XmlElement xe;
            XmlElement xeL;
            for (int i = 2; i < xlist.Count; i++)
            {
                xe = xmlR.CreateElement(xlist[i].Name);
                xe.SetAttribute("Name", ((XmlElement)xlist[i]).GetAttribute("Name"));
                xe.SetAttribute("Point", sPointValue);
                foreach (XmlNode xn in xlist[i].ChildNodes)
                {
                    xeL = (XmlElement)xn;
                    // Bounds are inclusive and the first matching band wins. Point 75 with bands
                    // 0-59, 60-79 and 80-100 picks the second band's text. Point, Min and Max must
                    // parse as integers, or ToInt32 throws.
                    if (sPointValue != "" && Convert.ToInt32(sPointValue) >= Convert.ToInt32(xeL.GetAttribute("Min")) && Convert.ToInt32(sPointValue) <= Convert.ToInt32(xeL.GetAttribute("Max")))
                    {
                        xe.InnerText = xeL.InnerText;
                        break;
                    }
                }
                xeR.AppendChild(xe);
            }
            return xmlR.OuterXml;
        }
    }
}
