namespace ZENTERENUnits
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.OleDb;
    using System.Globalization;
    using System.Security;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;

    /// <summary>
    /// Reads answer data for one form and builds paging queries, filter conditions and
    /// spreadsheet-XML export pieces for it.
    /// </summary>
    public class AnswerData : FileOption
    {
        private int FID;
        private bool isHasData;
        private bool isHasForm;
        private int UID;
        private XmlDocument xmlDoc = new XmlDocument();

        /// <summary>
        /// When ZENTERENApp.Normal is false, FID and UID stay at 0 and isHasForm is false. A uid of 0
        /// means the owner is looked up from the Form table. Otherwise the survey counts only when
        /// it is uid's and published, and its published form XML (f&lt;FID&gt;.cs in the owner's
        /// folder) is loaded into xmlDoc.
        /// </summary>
        public AnswerData(int fid, int uid)
        {
            this.isHasData = ZENTERENApp.Normal;
            if (!this.isHasData)
            {
                this.isHasForm = false;
            }
            else
            {
                this.FID = fid;
                this.isHasForm = true;
                if (uid == 0)
                {
                    // Only a row with EditStatus=2 counts. If there is no such row, isHasForm is
                    // false and UID stays 0.
                    OleDbDataReader reader = SqlHelper.ExecuteReader("SELECT TOP 1 UID,FormName FROM Form WHERE FID=" + this.FID.ToString() + " AND EditStatus=2");
                    if (reader.Read())
                    {
                        uid = Convert.ToInt32(reader["UID"]);
                        this.sFormName = reader["FormName"].ToString();
                        this.isHasForm = true;
                        // The reader is closed on both branches, before the early return as well.
                        reader.Close();
                    }
                    else
                    {
                        this.isHasForm = false;
                        reader.Close();
                        return;
                    }
                }
                this.UID = uid;
                DataTable dt = SqlHelper.Query("SELECT DataNum,DataVersion FROM Form WHERE FID=@FID AND UID=@UID AND EditStatus=2", new OleDbParameter[] { new OleDbParameter("@FID", this.FID), new OleDbParameter("@UID", this.UID) }).Tables[0];
                if (dt.Rows.Count == 0)
                {
                    this.isHasForm = false;
                    return;
                }
                this.DataNum = Convert.ToInt32(dt.Rows[0]["DataNum"]);
                // A null DataVersion becomes -1, as in FormStatistics.
                this.DataVersion = Convert.IsDBNull(dt.Rows[0]["DataVersion"]) ? -1 : Convert.ToInt32(dt.Rows[0]["DataVersion"]);
                this.sUserPath = this.getUserServerPath("a.htm", 1, this.UID);
                this.xmlDoc.XmlResolver = null;
                this.xmlDoc.LoadXml(this.readFile(this.sUserPath + @"\f" + this.FID.ToString() + ".cs"));
            }
        }

        /// <summary>
        /// Removes filter iFilter from the form file and keeps the stat&lt;FID&gt;_&lt;n&gt; files
        /// lined up with the filter positions that remain.
        /// </summary>
        public void updateFilter(int iFilter, int UID1, int FID1)
        {
            string userServerPath = this.getUserServerPath("a.htm", 1, UID1);
            XmlDocument document = new XmlDocument();
            // With a null resolver, loading does not fetch external entities or DTDs that the file
            // refers to.
            document.XmlResolver = null;
            document.Load(userServerPath + @"\f" + FID1.ToString() + ".cs");
            XmlNode node = document.SelectSingleNode("F/Expand/PageFunction/FilterList");
            // The count is read before the removal, because the rename loop below has to reach the
            // old last index.
            int count = node.ChildNodes.Count;
            node.RemoveChild(node.ChildNodes[iFilter]);
            this.createFile(userServerPath + @"\f" + FID1.ToString() + ".cs", document.OuterXml);
            this.delFile(userServerPath + @"\stat" + FID1.ToString() + "_" + iFilter + ".cs");
            // Files are renamed upward from the removed slot so that each target name is already
            // free. For example, with 4 filters and iFilter 1: _1 is deleted, _2 becomes _1, and
            // _3 becomes _2.
            for (int i = iFilter + 1; i < count; i++)
            {
                this.changeFileName(userServerPath + @"\stat" + FID1.ToString() + "_" + i.ToString() + ".cs", userServerPath + @"\stat" + FID1.ToString() + "_" + Convert.ToString((int) (i - 1)) + ".cs");
            }
        }

        /// <summary>
        /// Builds the SQL condition text from a saved filter string. The filter is '*'-separated.
        /// The first segment is "0" for AND, and anything else means OR. Each following segment is
        /// "field|type|value|op". For example, "0*3|2|5|2" with isGetData false returns "  WHERE
        /// (F3&gt;5) ".
        /// </summary>
        public static string[] analyzeCondition(string sCondition, bool isGetData)
        {
            StringBuilder builder = new StringBuilder();
            string[] strArray = sCondition.Split(new char[] { '*' });
            string str = "";
            int index = 0;
            int num2 = 0;
            string str2 = "";
            // Operator lists are indexed by the type code taken from the filter, and the op code
            // in the filter is an index into that list. Type codes that have no list here are left
            // null.
            string[][] expressionArray = new string[28][];
            expressionArray[0] = expressionArray[1] = "=,<>,Like,Not Like".Split(new char[] { ',' });
            expressionArray[21] = expressionArray[25] = expressionArray[2] = "=,<>,>,>=,<,<=".Split(new char[] { ',' });
            expressionArray[4] = expressionArray[5] = expressionArray[6] = expressionArray[7] = expressionArray[8] = expressionArray[9] = expressionArray[10] = expressionArray[11] = expressionArray[15] = expressionArray[19] = expressionArray[20] = expressionArray[22] = expressionArray[26] = expressionArray[27] = "=,<>".Split(new char[] { ',' });
            bool flag = false;
            // The first segment is overwritten with the joiner text, so it can be appended between
            // conditions further down.
            strArray[0] = (strArray[0] == "0") ? " AND " : " OR ";
            for (int i = 1; i < strArray.Length; i++)
            {
                string[] strArray2 = strArray[i].Split(new char[] { '|' });
                // The check is "> 0", so a colon at position 0 does not count as a "name:index"
                // field and falls through to the else branch.
                if (strArray2[0].IndexOf(":") > 0)
                {
                    str = strArray2[0].Split(new char[] { ':' })[0];
                    // The number after the colon decides the column, so "x:7" always targets F7.
                    index = Convert.ToInt32(strArray2[0].Split(new char[] { ':' })[1]);
                    str2 = "F" + index.ToString();
                }
                else
                {
                    str = strArray2[0];
                    // A numeric name maps straight to F<n>. Any other name has to pass
                    // toSqlFieldName, and the FormatException it throws is not caught here.
                    try
                    {
                        str2 = "F" + Convert.ToInt32(str).ToString();
                    }
                    catch
                    {
                        str2 = toSqlFieldName(str);
                    }
                }
                // A segment with fewer than two '|' parts fails here. The cases below that read
                // the op also need a fourth part.
                num2 = Convert.ToInt32(strArray2[1]);
                builder.Append("(");
                switch (num2)
                {
                    case 0:
                        // A type 0 condition refers to member columns, so it sets flag, and flag
                        // switches the join below to INNER.
                        flag = true;
                        switch (strArray2[3])
                        {
                            case "0":
                            case "1":
                                // Op codes 0 and 1 pick "=" or "<>". Single quotes are doubled, so
                                // O'Neil becomes 'O''Neil'.
                                builder.Append(str2 + expressionArray[num2][Convert.ToInt32(strArray2[3])] + "'" + strArray2[2].Replace("'", "''") + "'");
                                break;

                            case "2":
                                // Op codes 2 and 3 do a contains match with '%' on both sides.
                                // They do not use the operator list.
                                builder.Append(str2 + " LIKE '%" + strArray2[2].Replace("'", "''") + "%'");
                                break;

                            case "3":
                                builder.Append(str2 + " NOT LIKE '%" + strArray2[2].Replace("'", "''") + "%'");
                                break;
                        }
                        break;

                    case 1:
                        switch (strArray2[3])
                        {
                            case "0":
                            case "1":
                                builder.Append(str2 + expressionArray[num2][Convert.ToInt32(strArray2[3])] + "'" + strArray2[2].Replace("'", "''") + "'");
                                break;

                            case "2":
                                builder.Append(str2 + " LIKE '%" + strArray2[2].Replace("'", "''") + "%'");
                                break;

                            case "3":
                                builder.Append(str2 + " NOT LIKE '%" + strArray2[2].Replace("'", "''") + "%'");
                                break;
                        }
                        break;

                    case 2:
                    case 21:
                    case 25:
                        if (strArray2[2] == "")
                        {
                            builder.Append(str2 + expressionArray[num2][Convert.ToInt32(strArray2[3])] + " IS NULL");
                        }
                        else
                        {
                            // The value goes through toSqlNumber, so text that is not a number
                            // throws instead of reaching the SQL.
                            builder.Append(str2 + expressionArray[num2][Convert.ToInt32(strArray2[3])] + toSqlNumber(strArray2[2]));
                        }
                        break;

                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 11:
                    case 19:
                    case 22:
                    case 26:
                        if (strArray2[2] != "")
                        {
                            // A comma list turns into one comparison per value, ORed inside the
                            // same parentheses. For example, "1,3" with op 0 on F5 gives "(F5=1 OR
                            // F5=3)".
                            string[] strArray3 = strArray2[2].Split(new char[] { ',' });
                            for (int j = 0; j < strArray3.Length; j++)
                            {
                                builder.Append(str2 + expressionArray[num2][Convert.ToInt32(strArray2[3])] + toSqlNumber(strArray3[j]));
                                if (j < (strArray3.Length - 1))
                                {
                                    builder.Append(" OR ");
                                }
                            }
                        }
                        else
                        {
                            builder.Append(str2 + expressionArray[num2][Convert.ToInt32(strArray2[3])] + " IS NULL");
                        }
                        break;

                    case 8:
                    case 9:
                    case 10:
                    case 15:
                    case 20:
                        if (strArray2[2] != "")
                        {
                            builder.Append(str2 + expressionArray[num2][Convert.ToInt32(strArray2[3])] + "'" + strArray2[2].Replace("'", "''") + "'");
                        }
                        else
                        {
                            builder.Append(str2 + expressionArray[num2][Convert.ToInt32(strArray2[3])] + " IS NULL");
                        }
                        break;
                }
                builder.Append(")");
                // The joiner goes only between conditions and never after the last one.
                if (i < (strArray.Length - 1))
                {
                    builder.Append(strArray[0]);
                }
            }
            string str3 = builder.ToString();
            string[] strArray4 = new string[] { "", "" };
            // When any type 0 condition is present, both results depend on the member join.
            // Without one, [0] adds a LEFT join and [1] is the bare WHERE.
            if (isGetData)
            {
                if (flag)
                {
                    strArray4[0] = " AS Z INNER JOIN GUTable G ON Z.GUID=G.MID WHERE " + str3 + " ";
                    strArray4[1] = strArray4[0];
                }
                else
                {
                    strArray4[0] = " AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID  WHERE " + str3 + " ";
                    strArray4[1] = "  WHERE " + str3 + " ";
                }
                return strArray4;
            }
            if (flag)
            {
                strArray4[0] = " AS Z INNER JOIN GUTable G ON Z.GUID=G.MID WHERE " + str3 + " ";
                strArray4[1] = strArray4[0];
                return strArray4;
            }
            strArray4[0] = "  WHERE " + str3 + " ";
            strArray4[1] = strArray4[0];
            return strArray4;
        }

        /// <summary>
        /// Parses with the invariant culture and prints the number back out, so only a numeric
        /// literal is returned. For example, "1e2" gives "100", and "1,5" throws.
        /// </summary>
        private static string toSqlNumber(string sValue)
        {
            return decimal.Parse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts word characters with at most one dot, such as "Status" or "G.Status". Anything
        /// else, such as "a b" or "x;y", throws FormatException.
        /// </summary>
        private static string toSqlFieldName(string sName)
        {
            if (!Regex.IsMatch(sName, @"^\w+(\.\w+)?$"))
            {
                throw new FormatException();
            }
            return sName;
        }

        /// <summary>
        /// Returns an Excel XML workbook of page iPageNo of iPageSize answers, counted from the
        /// newest, of at most the iMaxExportNum newest answers that match sCondition: one header
        /// block and one row per answer, then a sheet per IT 23 item. isUseOptionCode writes the
        /// option codes of the OptionCode page function instead of the option texts.
        /// </summary>
        public string exportData(int iPageSize, int iPageNo, bool isGetItemInfo, bool isGetMemberInfo, string sExportdataTemplate, bool isUseOptionCode, bool isUseDataListSetup, string sCondition, int iMaxExportNum)
        {
            int iRecordCount;
            DataTable dt = this.getPageData(iPageSize, iPageNo, isGetMemberInfo, sCondition, iMaxExportNum, out iRecordCount);
            XmlNodeList xnlItem = this.xmlDoc.SelectNodes("F/P/I");
            string[,] aField = this.getExportDataField(xnlItem);
            // The three member fields come last in the field table.
            string[] aFieldSort = new string[aField.GetLength(0) - (isGetMemberInfo ? 0 : 3)];
            for (int i = 0; i < aFieldSort.Length; i++)
            {
                aFieldSort[i] = i.ToString();
                aField[i, 2] = SecurityElement.Escape(aField[i, 2]);
            }
            string[,] aOption = this.getOption(this.xmlDoc.SelectNodes("F/P/I/OG/O"), Convert.ToInt32(this.xmlDoc.DocumentElement.GetAttribute("OID")) + 1, isUseOptionCode ? this.xmlDoc.SelectSingleNode("F/Expand/PageFunction/OptionCode").InnerText : "");
            for (int i = 0; i < aOption.GetLength(0); i++)
            {
                aOption[i, 0] = SecurityElement.Escape(aOption[i, 0]);
                aOption[i, 1] = SecurityElement.Escape(aOption[i, 1]);
            }
            // The answers' own text is escaped once here, before the cells are written from it.
            foreach (DataRow dr in dt.Rows)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (dr[i] is string)
                    {
                        dr[i] = SecurityElement.Escape((string) dr[i]);
                    }
                }
            }
            int[] aRowsIndex = this.getRowsIndex(aFieldSort, aField, xnlItem);
            StringBuilder builder = new StringBuilder();
            builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><?mso-application progid=\"Excel.Sheet\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Styles><Style ss:ID=\"s37\"><Alignment ss:Vertical=\"Center\" ss:WrapText=\"1\"/></Style></Styles>");
            builder.Append("<Worksheet ss:Name=\"F" + this.FID.ToString() + "\"><Table>");
            builder.Append(this.getTableHead(aFieldSort, aField, xnlItem, this.getTableHeadRowNum(aField, aFieldSort), this.getTableColumnNum(xnlItem) + aFieldSort.Length - xnlItem.Count, aRowsIndex));
            foreach (DataRow dr in dt.Rows)
            {
                builder.Append(this.getTableBody(aFieldSort, aField, xnlItem, dr, aOption, isUseOptionCode ? 1 : 0));
            }
            builder.Append("</Table></Worksheet>");
            builder.Append(this.getItem23SheetTable(xnlItem, dt));
            builder.Append("</Workbook>");
            return builder.ToString();
        }

        /// <summary>
        /// Reads page iPageNo of iPageSize answers matching the saved filter sCondition, as
        /// getSQL pages them: page 1 holds the newest answers, each page oldest first. Only the
        /// iMaxNum newest answers are reached. With isGetMemberInfo each row also has the
        /// member fields GGUID, GUUserName and Status. iRecordCount is the number of matching
        /// answers.
        /// </summary>
        private DataTable getPageData(int iPageSize, int iPageNo, bool isGetMemberInfo, string sCondition, int iMaxNum, out int iRecordCount)
        {
            string sWhere = (sCondition == "") ? "" : analyzeCondition(sCondition, true)[0];
            iRecordCount = Convert.ToInt32(SqlHelper.GetSingle("SELECT COUNT(1) FROM Z" + this.FID.ToString() + sWhere));
            int iGetNum = Math.Min(Math.Min(iPageSize * iPageNo, iRecordCount), iMaxNum);
            int iTopNum = iGetNum - (iPageSize * (iPageNo - 1));
            if (iTopNum <= 0)
            {
                return new DataTable();
            }
            // The member form query also carries a filter, since the filter brings its own member join.
            string sSQL = (isGetMemberInfo || (sWhere != "")) ? this.getSQL(true, isGetMemberInfo ? sMemberField.Split(new char[] { ',' }) : new string[0], sWhere) : this.getSQL(false, null, "");
            return SqlHelper.Query(sSQL.Replace("<$TopNum$>", iTopNum.ToString()).Replace("<$GetNum$>", iGetNum.ToString())).Tables[0];
        }

        /// <summary>
        /// One D element per row, holding one element per column, named as the column.
        /// </summary>
        private static string getDataListXML(DataTable dt)
        {
            StringBuilder builder = new StringBuilder("<DataList>");
            foreach (DataRow dr in dt.Rows)
            {
                builder.Append("<D>");
                foreach (DataColumn dc in dt.Columns)
                {
                    string sName = XmlConvert.EncodeLocalName(dc.ColumnName);
                    builder.Append("<" + sName + ">" + SecurityElement.Escape(dr[dc].ToString()) + "</" + sName + ">");
                }
                builder.Append("</D>");
            }
            builder.Append("</DataList>");
            return builder.ToString();
        }

        /// <summary>
        /// Returns the text of the first filter whose MD5 attribute matches, or "" when none
        /// matches.
        /// </summary>
        public static string getFilterContent(string sFilter_MD5, string sFormCsPath)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(sFormCsPath);
            XmlNodeList childNodes = document.SelectSingleNode("F/Expand/PageFunction/FilterList").ChildNodes;
            for (int i = 0; i < childNodes.Count; i++)
            {
                if (((XmlElement) childNodes[i]).GetAttribute("MD5") == sFilter_MD5)
                {
                    // The filter content is the value of the element's first child node.
                    return childNodes[i].FirstChild.Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the inner XML of the FilterList node.
        /// </summary>
        public static string getFilterList(string sFormCsPath)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(sFormCsPath);
            XmlNode node = document.SelectSingleNode("F/Expand/PageFunction/FilterList");
            return node.InnerXml;
        }

        /// <summary>
        /// True when the index is below the number of filters. Because of this, a negative index
        /// also returns true.
        /// </summary>
        public static bool checkHasFilter(int iFilterIndex, string sFormCsPath)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(sFormCsPath);
            XmlNodeList childNodes = document.SelectSingleNode("F/Expand/PageFunction/FilterList").ChildNodes;
            if (childNodes.Count > iFilterIndex)
            {
                return true;
            }
            return false;
        }

        public string getField(XmlNodeList xnl)
        {
            StringBuilder builder = new StringBuilder();
            string str = "";
            string str2 = "";
            for (int num = 0; num < xnl.Count; num++)
            {
                if (xnl[num].Name != "P")
                {
                    continue;
                }
                XmlNodeList list = xnl[num].ChildNodes;
                for (int num2 = 0; num2 < list.Count; num2++)
                {
                    XmlElement element = (XmlElement) list[num2];
                    str = element.GetAttribute("IID");
                    XmlNodeList list2;
                    XmlNodeList list3;
                    switch (element.GetAttribute("IT"))
                    {
                        case "1":
                        case "2":
                        case "4":
                        case "6":
                        case "8":
                        case "10":
                        case "11":
                        case "13":
                        case "23":
                        case "25":
                            builder.Append("F" + str + ",");
                            break;

                        case "5":
                        case "9":
                            builder.Append("F" + str + ",F" + str + "_Input,");
                            break;

                        case "26":
                        case "27":
                            builder.Append("F" + str + ",");
                            list2 = list[num2].FirstChild.ChildNodes;
                            for (int num3 = 0; num3 < list2.Count; num3++)
                            {
                                builder.Append("F" + str + "_Input_" + ((XmlElement) list2[num3]).GetAttribute("OID") + ",");
                            }
                            break;

                        case "7":
                        case "15":
                        case "21":
                        case "22":
                            list2 = list[num2].FirstChild.NextSibling.ChildNodes;
                            for (int num3 = 0; num3 < list2.Count; num3++)
                            {
                                builder.Append("F" + ((XmlElement) list2[num3]).GetAttribute("SIID") + ",");
                            }
                            break;

                        case "19":
                        case "20":
                            list2 = list[num2].FirstChild.NextSibling.ChildNodes;
                            for (int num3 = 0; num3 < list2.Count; num3++)
                            {
                                string siid = ((XmlElement) list2[num3]).GetAttribute("SIID");
                                builder.Append("F" + siid + ",F" + siid + "_Input,");
                            }
                            break;

                        case "18":
                        case "24":
                            list2 = list[num2].FirstChild.NextSibling.ChildNodes;
                            list3 = list[num2].FirstChild.NextSibling.NextSibling.ChildNodes;
                            for (int num3 = 0; num3 < list2.Count; num3++)
                            {
                                str2 = ((XmlElement) list2[num3]).GetAttribute("SIID");
                                for (int num4 = 0; num4 < list3.Count; num4++)
                                {
                                    builder.Append("F" + str2 + "_" + ((XmlElement) list3[num4]).GetAttribute("OID") + ",");
                                }
                            }
                            break;
                    }
                }
            }
            return builder.ToString();
        }

        public XmlDocument xmlDoc_
        {
            get
            {
                return this.xmlDoc;
            }
            set
            {
                this.xmlDoc = value;
            }
        }

        public int FID_
        {
            get
            {
                return this.FID;
            }
            set
            {
                this.FID = value;
            }
        }

        public int UID_
        {
            get
            {
                return this.UID;
            }
            set
            {
                this.UID = value;
            }
        }

        public bool isHasForm_
        {
            get
            {
                return this.isHasForm;
            }
        }

        public bool isHasData_
        {
            get
            {
                return this.isHasData;
            }
        }

        string[][] aExpression;
        private int DataNum;
        private int DataVersion;
        private string sFormName;
        private string sFormXML;
        private string sUserPath;
        private const string sMemberField = "G.MID AS GGUID,GUUserName,Status";

        /// <summary>
        /// Returns page iPageNo of iPageSize answers matching the saved filter sCondition, as
        /// getPageData reads them: &lt;Root DataNum DataVersion RecordCount PageSize PageNo&gt;, the
        /// survey's form XML in ItemList when isGetItemInfo, then DataList with one D per answer.
        /// isGetMemberInfo adds the answering member's GGUID, GUUserName and Status to each D.
        /// </summary>
        public string getAnswerDataList(int iPageSize, int iPageNo, bool isGetItemInfo, bool isGetMemberInfo, string sCondition)
        {
            int iRecordCount;
            DataTable dt = this.getPageData(iPageSize, iPageNo, isGetMemberInfo, sCondition, int.MaxValue, out iRecordCount);
            return "<Root DataNum=\"" + this.DataNum.ToString() + "\" DataVersion=\"" + this.DataVersion.ToString() + "\" RecordCount=\"" + iRecordCount.ToString() + "\" PageSize=\"" + iPageSize.ToString() + "\" PageNo=\"" + iPageNo.ToString() + "\">" + (isGetItemInfo ? ("<ItemList>" + this.xmlDoc.DocumentElement.OuterXml + "</ItemList>") : "") + getDataListXML(dt) + "</Root>";
        }

        /// <summary>
        /// Returns the text after the first occurrence of sFeature, up to the next comma. For
        /// example, "x,2:3,5:1," with ",5:" gives "1".
        /// </summary>
        public string getItem12OptionValue(string sInput, string sFeature)
        {
            sInput = sInput.Substring(sInput.IndexOf(sFeature) + sFeature.Length);
            return sInput.Split(new char[] { ',' })[0];
        }

        /// <summary>
        /// Writes one worksheet per item with IT 23. The header row is ID followed by each child's
        /// text, copied as markup.
        /// </summary>
        public string getItem23SheetTable(XmlNodeList xnl, DataTable dt)
        {
            int num = 0;
            int num2 = 0;
            StringBuilder builder = new StringBuilder();
            string str = "<Cell ss:StyleID=\"s37\"><Data ss:Type=\"String\">";
            string str2 = "</Data></Cell>";
            XmlElement element = null;
            string strName = null;
            XmlNodeList list3 = null;
            for (int i = 0; i < xnl.Count; i++)
            {
                element = (XmlElement) xnl[i];
                if (element.GetAttribute("IT") == "23")
                {
                    builder.Append("<Worksheet ss:Name=\"" + SecurityElement.Escape(element.GetAttribute("IN")) + "\"><Table><Row>");
                    strName = "F" + element.GetAttribute("IID");
                    list3 = xnl[i].FirstChild.ChildNodes;
                    builder.Append(str + "ID" + str2);
                    for (num = 0; num < list3.Count; num++)
                    {
                        builder.Append(str + list3[num].InnerXml + str2);
                    }
                    builder.Append("</Row>");
                    num = 0;
                    while (num < dt.Rows.Count)
                    {
                        object[] objArray1 = new object[] { str, dt.Rows[num]["ID"].ToString(), str2 };
                        // Each line of the stored value becomes its own row, and each comma in a
                        // line starts a new cell. For example, "a,b\nc" gives the rows [ID,a,b]
                        // and [ID,c].
                        string[] strArray = new System.Text.RegularExpressions.Regex("\n").Split(dt.Rows[num][strName].ToString());
                        string str4 = string.Concat(objArray1);
                        for (num2 = 0; num2 < strArray.Length; num2++)
                        {
                            builder.Append("<Row>" + str4 + str + strArray[num2].Replace(",", str2 + str) + str2 + "</Row>");
                        }
                        num++;
                    }
                    builder.Append("</Table></Worksheet>");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Column 0 holds an option's label and column 1 its code. Both are indexed by OID, so
        /// ArrayLen must be larger than every OID and every code index.
        /// </summary>
        public string[,] getOption(XmlNodeList xnlOption, int ArrayLen, string sOptionCodeStr)
        {
            string[,] strArray = new string[ArrayLen, 2];
            for (int i = 0; i < xnlOption.Count; i++)
            {
                strArray[Convert.ToInt32(((XmlElement) xnlOption[i]).GetAttribute("OID")), 0] = xnlOption[i].FirstChild.Value;
            }
            if (sOptionCodeStr != "")
            {
                string[] strArray2 = sOptionCodeStr.Split(new char[] { ',' });
                string[] strArray3 = null;
                for (int j = 0; j < strArray2.Length; j++)
                {
                    // Entries have the form "oid|code". An entry with an empty oid is skipped, but
                    // an entry with no '|' throws.
                    strArray3 = strArray2[j].Split(new char[] { '|' });
                    if (strArray3[0] != "")
                    {
                        strArray[Convert.ToInt32(strArray3[0]), 1] = strArray3[1];
                    }
                }
            }
            return strArray;
        }

        /// <summary>
        /// Counts how many export columns the items take up, by type. The counts must agree with
        /// the cells that getTableBody writes. For example, type 12 with OS "1,2,3" adds 9.
        /// </summary>
        public int getTableColumnNum(XmlNodeList xnl)
        {
            int num = 0;
            int num2 = 0;
            for (int i = 0; i < xnl.Count; i++)
            {
                num2 = Convert.ToInt32(((XmlElement) xnl[i]).GetAttribute("IT"));
                switch (num2)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 6:
                    case 11:
                    case 13:
                    case 0x11:
                    case 0x17:
                    case 0x19:
                        num++;
                        continue;

                    case 5:
                    case 0x1a:
                        num += 2;
                        continue;

                    case 7:
                    case 0x15:
                    case 0x16:
                        // Splitting an empty attribute still gives one element, so an item with no
                        // list counts as one column.
                        num += ((XmlElement)xnl[i]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        continue;

                    case 8:
                    case 10:
                        num += ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length;
                        continue;

                    case 9:
                        num += ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length + 1;
                        continue;

                    case 12:
                        num += ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length * ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length;
                        continue;

                    case 20:
                        num += (((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length + 1) * ((XmlElement)xnl[i]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        continue;

                    case 0x1b:
                        num += ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length * 2;
                        continue;

                    case 15:
                    case 0x10:
                        num += ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length * ((XmlElement)xnl[i]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        continue;

                    case 0x13:
                        // Each sub item has an option cell and an input cell.
                        num += ((XmlElement)xnl[i]).GetAttribute("SI").Split(new char[] { ',' }).Length * 2;
                        continue;

                    case 0x12:
                    case 0x18:
                        num += ((XmlElement)xnl[i]).GetAttribute("SO").Split(new char[] { ',' }).Length * ((XmlElement)xnl[i]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        continue;
                }
            }
            return num;
        }

        /// <summary>
        /// Returns the number of header rows. A type that needs a third level returns 3 at once.
        /// Otherwise any two-level type raises the result from 1 to 2.
        /// </summary>
        public int getTableHeadRowNum(string[,] xmlField, string[] aFieldSort)
        {
            int num = 1;
            int index = 0;
            for (int i = 0; i < aFieldSort.Length; i++)
            {
                // aFieldSort holds row indexes into the xmlField table, and column 1 of that table
                // is the type.
                index = Convert.ToInt32(xmlField[Convert.ToInt32(aFieldSort[i]), 1]);
                switch (index)
                {
                    case 5:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 21:
                    case 22:
                    case 26:
                    case 27:
                        num = 2;
                        break;

                    case 12:
                    case 15:
                    case 16:
                    case 18:
                    case 19:
                    case 20:
                    case 24:
                        return 3;
                }
            }
            return num;
        }

        /// <summary>
        /// Returns one answer as &lt;Root DataNum DataVersion [RecordCount]&gt;&lt;ItemList&gt;(the survey's
        /// form XML, F/P/I/OG/O)&lt;/ItemList&gt;&lt;DataList&gt;&lt;D&gt;(one element per column: ID, GUID,
        /// F&lt;IID&gt; ...)&lt;/D&gt;&lt;/DataList&gt;&lt;/Root&gt;. The answer is the one with ID when ID &gt; 0,
        /// else the iIndex-th newest of those matching the saved filter sCondition. DataList is
        /// empty when there is none. RecordCount, the number of matching answers, only when
        /// isGetRecordCount.
        /// </summary>
        public string getSingleData(string sCondition, int iIndex, int ID, string sFinger, bool isGetRecordCount)
        {
            string sWhere = (sCondition == "") ? "" : analyzeCondition(sCondition, true)[0];
            DataTable dt = SqlHelper.Query(this.getSQL_SingleData(true, new string[0], sWhere, iIndex, ID, sFinger)).Tables[0];
            string sRecordCount = isGetRecordCount ? (" RecordCount=\"" + Convert.ToInt32(SqlHelper.GetSingle("SELECT COUNT(1) FROM Z" + this.FID.ToString() + sWhere)).ToString() + "\"") : "";
            return "<Root DataNum=\"" + this.DataNum.ToString() + "\" DataVersion=\"" + this.DataVersion.ToString() + "\"" + sRecordCount + "><ItemList>" + this.xmlDoc.DocumentElement.OuterXml + "</ItemList>" + getDataListXML(dt) + "</Root>";
        }

        /// <summary>
        /// Pages from the newest end. The inner TOP takes the GetNum newest rows by ID, and the
        /// outer TOP takes the TopNum lowest IDs of those in ascending order. For example, GetNum
        /// 30 and TopNum 10 give the 21st to 30th newest rows, oldest first.
        /// </summary>
        public string getSQL(bool isMemberForm, string[] aMemberField, string sCondition)
        {
            string str = "";
            if (!isMemberForm)
            {
                // The <$TopNum$> and <$GetNum$> markers are left in the text for the caller to
                // replace.
                str = "SELECT TOP <$TopNum$> * FROM (SELECT TOP <$GetNum$> Z.* FROM Z" + this.FID.ToString() + " AS Z" + sCondition + " ORDER BY ID DESC) T ORDER BY ID";
            }
            else
            {
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < aMemberField.Length; i++)
                {
                    // Each member field is prefixed with a comma so it follows Z.* in the select
                    // list.
                    builder.Append("," + aMemberField[i]);
                }
                if (sCondition == "")
                {
                    // With no condition, a default LEFT join is used so that the G columns in the
                    // select list still resolve.
                    sCondition = "  AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID ";
                }
                str = "SELECT TOP  <$TopNum$> * FROM (SELECT TOP <$GetNum$> Z.*" + builder.ToString() + " FROM Z" + this.FID.ToString() + "   " + sCondition + " ORDER BY ID DESC) T ORDER BY ID";
            }
            return str;
        }

        /// <summary>
        /// This overload pages from the oldest end and returns each page newest first. isNotUse
        /// only selects this overload.
        /// </summary>
        public string getSQL(bool isMemberForm, string[] aMemberField, string sCondition, bool isNotUse)
        {
            string str = "";
            if (!isMemberForm)
            {
                str = "SELECT TOP <$TopNum$> * FROM (SELECT TOP <$GetNum$> Z.* FROM Z" + this.FID.ToString() + " AS Z" + sCondition + " ORDER BY ID ) T ORDER BY ID DESC";
            }
            else
            {
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < aMemberField.Length; i++)
                {
                    builder.Append("," + aMemberField[i]);
                }
                if (sCondition == "")
                {
                    sCondition = "  AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID ";
                }
                str = "SELECT TOP  <$TopNum$> * FROM (SELECT TOP <$GetNum$> Z.*" + builder.ToString() + " FROM Z" + this.FID.ToString() + "   " + sCondition + " ORDER BY ID ) T ORDER BY ID DESC";
            }
            return str;
        }

        /// <summary>
        /// Builds a query for one answer. For a member form, ID &gt; 0 wins and the row is read by
        /// ID alone, ignoring sCondition. Otherwise iIndex &gt; 0 takes the iIndex-th newest row.
        /// Otherwise the row is found by sFinger.
        /// </summary>
        public string getSQL_SingleData(bool isMemberForm, string[] aMemberField, string sCondition, int iIndex, int ID, string sFinger)
        {
            string str = "";
            if (!isMemberForm)
            {
                // For a form that is not a member form, only iIndex is used. ID and sFinger have
                // no effect.
                str = "SELECT TOP 1 * FROM (SELECT TOP " + iIndex.ToString() + " Z.* FROM Z" + this.FID.ToString() + " AS Z" + sCondition + " ORDER BY ID DESC) T ORDER BY ID";
            }
            else
            {
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < aMemberField.Length; i++)
                {
                    builder.Append("," + aMemberField[i]);
                }
                if (sCondition == "")
                {
                    if (ID > 0)
                    {
                        sCondition = "  AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID WHERE ID=" + ID.ToString() + " ";
                    }
                    else if (iIndex > 0)
                    {
                        sCondition = "  AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID ";
                    }
                    else
                    {
                        // A null sFinger is treated as empty, and quotes are doubled before the
                        // value is embedded.
                        sCondition = "  AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID WHERE Z.Finger='" + (sFinger ?? "").Replace("'", "''") + "'";
                    }
                }
                else
                {
                    if (ID > 0)
                    {
                        sCondition = "";
                    }
                }
                if (ID > 0)
                {
                    str = "SELECT TOP  1 *  FROM Z" + this.FID.ToString() + "   WHERE ID=" + ID.ToString();
                }
                else if (iIndex > 0)
                {
                    str = "SELECT TOP  1 * FROM (SELECT TOP " + iIndex.ToString() + " Z.*" + builder.ToString() + " FROM Z" + this.FID.ToString() + "   " + sCondition + " ORDER BY ID DESC) T ORDER BY ID";
                }
                else
                {
                    str = "SELECT TOP 1 Z.*" + builder.ToString() + " FROM Z" + this.FID.ToString() + "   " + sCondition + " ORDER BY ID DESC";
                }
            }
            return str;
        }

        /// <summary>
        /// Writes one spreadsheet row for an answer. The cells must follow the same per-type column
        /// counts as getTableColumnNum and getRowsIndex, or the data will not line up under the
        /// header.
        /// </summary>
        public string getTableBody(string[] aFieldSort, string[,] aField, XmlNodeList xnlItem, DataRow dr, string[,] aOptionToValue, int iOptionColumn)
        {
            StringBuilder builder = new StringBuilder();
            int index = 0;
            int num2 = 0;
            string strA = null;
            string str3 = null;
            string str4 = "<Cell ss:StyleID=\"s37\"><Data ss:Type=\"String\">";
            string str5 = "<Cell ss:StyleID=\"s37\"><Data ss:Type=\"Number\">";
            string str6 = "</Data></Cell>";
            string pattern = "\n";
            // The DataRow column is named by the alias, so the select expression is renamed to
            // GGUID. This changes the caller's array, so later calls find nothing left to rename.
            for (int i = 0; i < aField.GetLength(0); i++)
            {
                if (aField[i, 0] == "G.MID AS GGUID")
                {
                    aField[i, 0] = "GGUID";
                    break;
                }
            }
            for (int j = 0; j < aFieldSort.Length; j++)
            {
                string str7 = aField[Convert.ToInt32(aFieldSort[j]), 0];
                num2 = Convert.ToInt32(aField[Convert.ToInt32(aFieldSort[j]), 1]);
                if (num2 != 0)
                {
                    index = Convert.ToInt32(aField[Convert.ToInt32(aFieldSort[j]), 3]);
                }
                try
                {
                    strA = dr[aField[Convert.ToInt32(aFieldSort[j]), 0]].ToString();
                }
                catch (Exception)
                {
                    // A field missing from the row is written as missing, not as the previous
                    // field's value.
                    strA = null;
                }
                int num3 = num2;
                switch (num3)
                {
                    case 0:
                    case 1:
                    case 3:
                    case 13:
                        // "^Null" marks a value that is missing.
                        builder.Append(str4 + ((strA == null) ? "^Null" : strA) + str6);
                        continue;

                    case 0x17:
                        builder.Append(str4 + "见附表" + str6);
                        continue;

                    case 2:
                    case 0x19:
                        // An empty value is written as an empty text cell, since an empty Number
                        // cell is not valid.
                        builder.Append(((strA == "") ? str4 : str5) + ((strA == null) ? "^Null" : strA) + str6);
                        continue;

                    case 4:
                    case 5:
                    case 6:
                    case 11:
                    case 0x1a:
                        // The stored value is an option index into aOptionToValue. iOptionColumn 0
                        // gives the label and 1 gives the code.
                        builder.Append(str4 + ((strA == "") ? "^Null" : aOptionToValue[Convert.ToInt32(strA), iOptionColumn]) + str6);
                        if ((num2 == 5) || (num2 == 0x1a))
                        {
                            str3 = dr[aField[Convert.ToInt32(aFieldSort[j]), 0] + "_Input"].ToString();
                            builder.Append(str4 + ((str3 == null) ? "^Null" : str3) + str6);
                        }
                        continue;

                    case 7:
                    case 0x16:
                        {
                            foreach (string str9 in ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' }))
                            {
                                strA = dr["F" + str9].ToString();
                                builder.Append(str4 + ((strA == "") ? "^Null" : aOptionToValue[Convert.ToInt32(strA), iOptionColumn]) + str6);
                            }
                            continue;
                        }
                    case 8:
                    case 9:
                    case 10:
                        {
                            string[] strArray2 = ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' });
                            for (int k = 0; k < strArray2.Length; k++)
                            {
                                strA = "," + strA + ",";
                                // Wrapping the value in commas stops option "1" from matching
                                // "11". For example, ",11," does not contain ",1,".
                                if (strA.IndexOf("," + strArray2[k] + ",") >= 0)
                                {
                                    builder.Append(str4 + aOptionToValue[Convert.ToInt32(strArray2[k]), iOptionColumn] + str6);
                                }
                                else
                                {
                                    builder.Append(str4 + str6);
                                }
                            }
                            if (num2 != 9)
                            {
                                continue;
                            }
                            str3 = dr[aField[Convert.ToInt32(aFieldSort[j]), 0] + "_Input"].ToString();
                            builder.Append(str4 + ((strA == null) ? "^Null" : str3) + str6);
                            continue;
                        }
                    case 0x1b:
                        {
                            string[] strArray3 = ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' });
                            for (int k = 0; k < strArray3.Length; k++)
                            {
                                strA = "," + strA + ",";
                                if (strA.IndexOf("," + strArray3[k] + ",") >= 0)
                                {
                                    builder.Append(str4 + aOptionToValue[Convert.ToInt32(strArray3[k]), iOptionColumn] + str6);
                                    builder.Append(str4 + dr[aField[Convert.ToInt32(aFieldSort[j]), 0] + "_Input_" + strArray3[k]] + str6);
                                }
                                else
                                {
                                    builder.Append(str4 + str6 + str4 + str6);
                                }
                            }
                            continue;
                        }
                    case 12:
                        {
                            string[] strArray4 = ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' });
                            string[] strArray5 = new string[strArray4.Length];
                            string[] strArray6 = new string[strArray4.Length];
                            // Each option gets one empty cell per rank position, so the block is
                            // options × options cells wide.
                            for (int k = 0; k < strArray4.Length; k++)
                            {
                                strArray5[k] = str4 + str6;
                            }
                            string str10 = string.Join(",", strArray5);
                            if (strA == "")
                            {
                                for (int k = 0; k < strArray4.Length; k++)
                                {
                                    builder.Append(string.Join("", strArray5));
                                }
                                continue;
                            }
                            for (int k = 0; k < strArray4.Length; k++)
                            {
                                strArray6 = str10.Split(new char[] { ',' });
                                try
                                {
                                    // The stored text is read as ",option:rank,". The rank puts
                                    // "OK" at position rank-1 of that option's block. A missing or
                                    // out-of-range rank leaves the block empty.
                                    strArray6[Convert.ToInt32(this.getItem12OptionValue(strA, "," + strArray4[k] + ":")) - 1] = str4 + "OK" + str6;
                                }
                                catch
                                {
                                }
                                builder.Append(string.Join("", strArray6));
                            }
                            continue;
                        }
                    case 15:
                        {
                            string[] strArray7 = ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' });
                            string[] strArray8 = ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' });
                            for (int k = 0; k < strArray7.Length; k++)
                            {
                                strA = "," + dr["F" + strArray7[k]].ToString() + ",";
                                for (int m = 0; m < strArray8.Length; m++)
                                {
                                    if (strA.IndexOf("," + strArray8[m] + ",") >= 0)
                                    {
                                        builder.Append(str4 + aOptionToValue[Convert.ToInt32(strArray8[m]), iOptionColumn] + str6);
                                    }
                                    else
                                    {
                                        builder.Append(str4 + str6);
                                    }
                                }
                            }
                            continue;
                        }
                    case 0x10:
                        {
                            string[] strArray9 = ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' });
                            string[] strArray10 = ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' });
                            if (strA == "")
                            {
                                for (int k = 0; k < strArray9.Length; k++)
                                {
                                    for (int m = 0; m < strArray10.Length; m++)
                                    {
                                        builder.Append(str4 + str6);
                                    }
                                }
                            }
                            else
                            {
                                // Line breaks become commas and the last character is dropped.
                                // Each remaining piece becomes its own cell.
                                strA = Regex.Replace(strA, pattern, ",");
                                strA = strA.Substring(0, strA.Length - 1);
                                builder.Append(str4 + strA.Replace(",", str6 + str4) + str6);
                            }
                            continue;
                        }
                    case 0x11:
                        builder.Append(str4 + dr[aField[Convert.ToInt32(aFieldSort[j]), 0] + "_FileName"].ToString() + str6);
                        continue;

                    case 0x12:
                    case 0x18:
                        {
                            string[] strArray11 = ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' });
                            string[] strArray12 = ((XmlElement)xnlItem[index]).GetAttribute("SO").Split(new char[] { ',' });
                            for (int k = 0; k < strArray11.Length; k++)
                            {
                                for (int m = 0; m < strArray12.Length; m++)
                                {
                                    strA = dr["F" + strArray11[k] + "_" + strArray12[m]].ToString();
                                    builder.Append(str4 + ((strA == "") ? "^Null" : aOptionToValue[Convert.ToInt32(strA), iOptionColumn]) + str6);
                                }
                            }
                            continue;
                        }
                    case 0x13:
                        {
                            foreach (string str12 in ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' }))
                            {
                                strA = dr["F" + str12].ToString();
                                builder.Append(str4 + ((strA == "") ? "^Null" : aOptionToValue[Convert.ToInt32(strA), iOptionColumn]) + str6);
                                builder.Append(str4 + dr["F" + str12 + "_Input"].ToString() + str6);
                            }
                            continue;
                        }
                    case 20:
                        {
                            string[] strArray13 = ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' });
                            string[] strArray14 = ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' });
                            for (int k = 0; k < strArray13.Length; k++)
                            {
                                strA = "," + dr["F" + strArray13[k]].ToString() + ",";
                                for (int m = 0; m < strArray14.Length; m++)
                                {
                                    if (strA.IndexOf("," + strArray14[m] + ",") >= 0)
                                    {
                                        builder.Append(str4 + aOptionToValue[Convert.ToInt32(strArray14[m]), iOptionColumn] + str6);
                                    }
                                    else
                                    {
                                        builder.Append(str4 + str6);
                                    }
                                }
                                builder.Append(str4 + dr["F" + strArray13[k] + "_Input"].ToString() + str6);
                            }
                            continue;
                        }
                    case 0x15:
                        {
                            foreach (string str13 in ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' }))
                            {
                                strA = dr["F" + str13].ToString();
                                builder.Append(((strA == "") ? str4 : str5) + strA + str6);
                            }
                            continue;
                        }
                }
            }
            return ("<Row>" + builder.ToString() + "</Row>");
        }

        /// <summary>
        /// Builds the field table. Column 0 is the select name, 1 the type, 2 the title and 3 the
        /// index into xnl.
        /// </summary>
        public string[,] getExportDataField(XmlNodeList xnl)
        {
            int index = 0;
            ArrayList list = new ArrayList();
            ArrayList list2 = new ArrayList();
            ArrayList list3 = new ArrayList();
            ArrayList list4 = new ArrayList();
            string[] strArray = "ID,GUID,IP,SUBMITTIME,Point,AnswerTime".Split(new char[] { ',' });
            string[] strArray2 = "ID,答卷会员ID,IP,提交时间,得分,回答用时".Split(new char[] { ',' });
            index = 0;
            while (index < strArray.Length)
            {
                // The six fixed answer fields have type 0. Their column 3 is their own position,
                // not an item index.
                list.Add(strArray[index]);
                list2.Add(strArray2[index]);
                list3.Add("0");
                list4.Add(index.ToString());
                index++;
            }
            index = 0;
            while (index < xnl.Count)
            {
                XmlElement element = (XmlElement)xnl[index];
                list.Add("F" + element.GetAttribute("IID"));
                list2.Add(element.GetAttribute("IN"));
                list3.Add(element.GetAttribute("IT"));
                list4.Add(index.ToString());
                index++;
            }
            // The member fields come last, with type 0 and an empty item index.
            string[] strArray3 = "G.MID AS GGUID,GUUserName,Status".Split(new char[] { ',' });
            string[] strArray4 = "会员ID,用户名,状态".Split(new char[] { ',' });
            index = 0;
            while (index < strArray3.Length)
            {
                list.Add(strArray3[index]);
                list2.Add(strArray4[index]);
                list3.Add("0");
                list4.Add("");
                index++;
            }
            string[,] strArray5 = new string[list.Count, 4];
            for (index = 0; index < list.Count; index++)
            {
                strArray5[index, 0] = list[index].ToString();
                strArray5[index, 1] = list3[index].ToString();
                strArray5[index, 2] = list2[index].ToString();
                strArray5[index, 3] = list4[index].ToString();
            }
            return strArray5;
        }

        /// <summary>
        /// Returns the 1-based starting column of each field, which is used as ss:Index. For
        /// example, ID (1 column) followed by a type 5 item (2 columns) starts the next field at 4,
        /// giving 1, 2, 4.
        /// </summary>
        public int[] getRowsIndex(string[] aFieldSort, string[,] aField, XmlNodeList xnlItem)
        {
            int[] numArray = new int[aFieldSort.Length];
            int num = 0;
            int num2 = 1;
            int index = 0;
            for (int i = 0; i < aFieldSort.Length; i++)
            {
                num = Convert.ToInt32(aField[Convert.ToInt32(aFieldSort[i]), 1]);
                if (num != 0)
                {
                    index = Convert.ToInt32(aField[Convert.ToInt32(aFieldSort[i]), 3]);
                }
                numArray[i] = num2;
                int num4 = num;
                switch (num4)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 6:
                    case 11:
                    case 13:
                    case 0x11:
                    case 0x17:
                    case 0x19:
                        num2++;
                        break;

                    case 5:
                    case 0x1a:
                        num2 += 2;
                        break;

                    case 7:
                    case 0x15:
                    case 0x16:
                        num2 += ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        break;

                    case 8:
                    case 10:
                        num2 += ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' }).Length;
                        break;

                    case 9:
                        num2 += ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' }).Length + 1;
                        break;

                    case 12:
                        num2 += ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' }).Length * ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' }).Length;
                        break;

                    case 20:
                        num2 += (((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' }).Length + 1) * ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        break;

                    case 0x1b:
                        num2 += ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' }).Length * 2;
                        break;

                    case 15:
                    case 0x10:
                        num2 += ((XmlElement)xnlItem[index]).GetAttribute("OS").Split(new char[] { ',' }).Length * ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        break;

                    case 0x13:
                        num2 += ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' }).Length * 2;
                        break;

                    case 0x12:
                    case 0x18:
                        {
                            num2 += ((XmlElement)xnlItem[index]).GetAttribute("SO").Split(new char[] { ',' }).Length * ((XmlElement)xnlItem[index]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                            break;
                        }
                }
            }
            return numArray;
        }

        /// <summary>
        /// Builds up to three header rows. A single-column field spans all rows with MergeDown. A
        /// grouped field puts its title on the first row and its parts on the lower rows. Part
        /// labels are copied as markup (InnerXml), so they stay escaped.
        /// </summary>
        public string getTableHead(string[] aFieldSort, string[,] aField, XmlNodeList xnlItem, int iTableHeadRowsNum, int iTableColumnNum, int[] aRowsIndex)
        {
            StringBuilder builder = new StringBuilder();
            int num = 0;
            int num2 = 0;
            StringBuilder[] builderArray = new StringBuilder[] { new StringBuilder(), new StringBuilder(), new StringBuilder() };
            for (int x = 0; x < aFieldSort.Length; x++)
            {
                string str2 = aFieldSort[x];
                num = Convert.ToInt32(aField[Convert.ToInt32(str2), 1]);
                string str = aField[Convert.ToInt32(str2), 2];
                if (num != 0)
                {
                    num2 = Convert.ToInt32(aField[Convert.ToInt32(str2), 3]);
                }
                string str3 = "<Cell ss:StyleID=\"s37\" ";
                string str4 = "<Cell ss:StyleID=\"s37\" ";
                string str5 = "<Cell ss:StyleID=\"s37\" ";
                string str6 = "<Cell ss:StyleID=\"s37\" ";
                string str7 = "<Data ss:Type=\"String\">";
                string str8 = "</Data></Cell>";
                // Cells on the lower rows start with ss:Index, so they jump to the field's column
                // past any cells merged down from above.
                str4 = str3 + " ss:Index=\"" + Convert.ToString(aRowsIndex[x]) + "\"";
                str5 = str3 + " ss:Index=\"" + Convert.ToString(aRowsIndex[x]) + "\"";
                switch (num)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 6:
                    case 11:
                    case 13:
                    case 0x11:
                    case 0x17:
                    case 0x19:
                        // MergeDown is iTableHeadRowsNum-1, so with 3 header rows a plain field
                        // covers rows 1 to 3.
                        builderArray[0].Append(str3 + ((iTableHeadRowsNum == 1) ? "" : ("ss:MergeDown=\"" + Convert.ToString((int)(iTableHeadRowsNum - 1)) + "\"")) + ">" + str7 + str + str8);
                        break;

                    case 5:
                    case 0x1a:
                        // The title spans two columns, for the option and its input. MergeDown 1
                        // is added only when there are 3 header rows, so the parts still end up on
                        // the last row.
                        builderArray[0].Append(str3 + ((iTableHeadRowsNum == 2) ? "" : "ss:MergeDown=\"1\"") + " ss:MergeAcross=\"1\">" + str7 + str + str8);
                        builderArray[iTableHeadRowsNum - 1].Append(str4 + ">" + str7 + "选项" + str8 + str3 + ">" + str7 + "输入项" + str8);
                        break;

                    case 7:
                    case 0x15:
                    case 0x16:
                        {
                            XmlNodeList list = ((XmlElement)xnlItem[num2]).ChildNodes[1].ChildNodes;
                            builderArray[0].Append(str3 + ((iTableHeadRowsNum == 2) ? "" : "ss:MergeDown=\"1\"") + " ss:MergeAcross=\"" + Convert.ToString((int)(list.Count - 1)) + "\">" + str7 + str + str8);
                            builderArray[iTableHeadRowsNum - 1].Append(str4 + ">" + str7 + list[0].InnerXml + str8);
                            for (int i = 1; i < list.Count; i++)
                            {
                                builderArray[iTableHeadRowsNum - 1].Append(str3 + ">" + str7 + list[i].InnerXml + str8);
                            }
                            break;
                        }
                    case 8:
                    case 10:
                        {
                            XmlNodeList childNodes = ((XmlElement)xnlItem[num2]).FirstChild.ChildNodes;
                            builderArray[0].Append(str3 + ((iTableHeadRowsNum == 2) ? "" : "ss:MergeDown=\"1\"") + " ss:MergeAcross=\"" + Convert.ToString((int)(childNodes.Count - 1)) + "\">" + str7 + str + str8);
                            builderArray[iTableHeadRowsNum - 1].Append(str4 + ">" + str7 + childNodes[0].InnerXml + str8);
                            for (int i = 1; i < childNodes.Count; i++)
                            {
                                builderArray[iTableHeadRowsNum - 1].Append(str3 + ">" + str7 + childNodes[i].InnerXml + str8);
                            }
                            break;
                        }
                    case 0x1b:
                        {
                            XmlNodeList list = ((XmlElement)xnlItem[num2]).FirstChild.ChildNodes;
                            builderArray[0].Append(str3 + ((iTableHeadRowsNum == 2) ? "" : "ss:MergeDown=\"1\"") + " ss:MergeAcross=\"" + Convert.ToString((int)((list.Count * 2) - 1)) + "\">" + str7 + str + str8);
                            builderArray[iTableHeadRowsNum - 1].Append(str4 + ">" + str7 + list[0].InnerXml + str8 + str3 + ">" + str7 + "输入项" + str8);
                            for (int i = 1; i < list.Count; i++)
                            {
                                builderArray[iTableHeadRowsNum - 1].Append(str3 + ">" + str7 + list[i].InnerXml + str8 + str3 + ">" + str7 + "输入项" + str8);
                            }
                            break;
                        }
                    case 9:
                        {
                            XmlNodeList list = ((XmlElement)xnlItem[num2]).FirstChild.ChildNodes;
                            // MergeAcross is the option count without -1, because the extra input
                            // column follows the options.
                            builderArray[0].Append(str3 + ((iTableHeadRowsNum == 2) ? "" : "ss:MergeDown=\"1\"") + " ss:MergeAcross=\"" + Convert.ToString(list.Count) + "\">" + str7 + str + str8);
                            builderArray[iTableHeadRowsNum - 1].Append(str4 + ">" + str7 + list[0].InnerXml + str8);
                            for (int i = 1; i < list.Count; i++)
                            {
                                builderArray[iTableHeadRowsNum - 1].Append(str3 + ">" + str7 + list[i].InnerXml + str8);
                            }
                            builderArray[iTableHeadRowsNum - 1].Append(str3 + ">" + str7 + "输入项" + str8);
                            break;
                        }
                    case 12:
                        {
                            XmlNodeList list = ((XmlElement)xnlItem[num2]).FirstChild.ChildNodes;
                            // The title spans count² columns. For example, 3 options give
                            // MergeAcross 8, then 3 groups of "排列1..3".
                            builderArray[0].Append(str3 + " ss:MergeAcross=\"" + Convert.ToString((int)((list.Count * list.Count) - 1)) + "\">" + str7 + str + str8);
                            int count = list.Count;
                            for (int i = 0; i < count; i++)
                            {
                                builderArray[1].Append(((i == 0) ? str4 : str3) + " ss:MergeAcross=\"" + Convert.ToString((int)(count - 1)) + "\">" + str7 + list[i].InnerXml + str8);
                                builderArray[2].Append(((i == 0) ? str5 : str3) + ">" + str7 + "排列1" + str8);
                                for (int j = 2; j <= count; j++)
                                {
                                    builderArray[2].Append(str3 + ">" + str7 + "排列" + j.ToString() + str8);
                                }
                            }
                            break;
                        }
                    case 15:
                        {
                            XmlNodeList list = ((XmlElement)xnlItem[num2]).ChildNodes[1].ChildNodes;
                            XmlNodeList list3 = ((XmlElement)xnlItem[num2]).ChildNodes[0].ChildNodes;
                            builderArray[0].Append(str3 + "  ss:MergeAcross=\"" + Convert.ToString((int)((list.Count * list3.Count) - 1)) + "\">" + str7 + str + str8);
                            int count = list.Count;
                            for (int i = 0; i < count; i++)
                            {
                                builderArray[1].Append(((i == 0) ? str4 : str3) + "  ss:MergeAcross=\"" + Convert.ToString((int)(list3.Count - 1)) + "\">" + str7 + list[i].InnerXml + str8);
                                builderArray[2].Append(((i == 0) ? str5 : str3) + ">" + str7 + list3[0].InnerXml + str8);
                                for (int j = 1; j < list3.Count; j++)
                                {
                                    builderArray[2].Append(str3 + ">" + str7 + list3[j].InnerXml + str8);
                                }
                            }
                            break;
                        }
                    case 19:
                        {
                            XmlNodeList list = ((XmlElement)xnlItem[num2]).ChildNodes[1].ChildNodes;
                            builderArray[0].Append(str3 + "  ss:MergeAcross=\"" + Convert.ToString((int)((list.Count * 2) - 1)) + "\">" + str7 + str + str8);
                            builderArray[1].Append(str4 + "  ss:MergeAcross=\"1\">" + str7 + list[0].InnerXml + str8);
                            builderArray[2].Append(str5 + ">" + str7 + "选项" + str8 + str3 + ">" + str7 + "输入项" + str8);
                            for (int i = 1; i < list.Count; i++)
                            {
                                builderArray[1].Append(str3 + "  ss:MergeAcross=\"1\">" + str7 + list[i].InnerXml + str8);
                                builderArray[2].Append(str3 + ">" + str7 + "选项" + str8 + str3 + ">" + str7 + "输入项" + str8);
                            }
                            break;
                        }
                    case 20:
                        {
                            XmlNodeList list = ((XmlElement)xnlItem[num2]).ChildNodes[1].ChildNodes;
                            XmlNodeList list3 = ((XmlElement)xnlItem[num2]).ChildNodes[0].ChildNodes;
                            // Each row label covers its options plus one input column. For
                            // example, 2 labels and 3 options give MergeAcross 7.
                            builderArray[0].Append(str3 + " ss:MergeAcross=\"" + Convert.ToString((int)((list.Count * (list3.Count + 1)) - 1)) + "\">" + str7 + str + str8);
                            int count = list.Count;
                            for (int i = 0; i < count; i++)
                            {
                                builderArray[1].Append(((i == 0) ? str4 : str3) + " ss:MergeAcross=\"" + Convert.ToString(list3.Count) + "\">" + str7 + list[i].InnerXml + str8);
                                builderArray[2].Append(((i == 0) ? str5 : str3) + ">" + str7 + list3[0].InnerXml + str8);
                                for (int j = 1; j < list3.Count; j++)
                                {
                                    builderArray[2].Append(str3 + ">" + str7 + list3[j].InnerXml + str8);
                                }
                                builderArray[2].Append(str3 + ">" + str7 + "输入项" + str8);
                            }
                            break;
                        }
                    case 0x10:
                        {
                            XmlNodeList list = ((XmlElement)xnlItem[num2]).ChildNodes[1].ChildNodes;
                            XmlNodeList list3 = ((XmlElement)xnlItem[num2]).ChildNodes[0].ChildNodes;
                            builderArray[0].Append(str3 + "  ss:MergeAcross=\"" + Convert.ToString((int)((list.Count * list3.Count) - 1)) + "\">" + str7 + str + str8);
                            int count = list.Count;
                            for (int i = 0; i < count; i++)
                            {
                                builderArray[1].Append(((i == 0) ? str4 : str3) + "  ss:MergeAcross=\"" + Convert.ToString((int)(list3.Count - 1)) + "\">" + str7 + list[i].InnerXml + str8);
                                builderArray[2].Append(((i == 0) ? str5 : str3) + ">" + str7 + list3[0].InnerXml + str8);
                                for (int j = 1; j < list3.Count; j++)
                                {
                                    builderArray[2].Append(str3 + ">" + str7 + list3[j].InnerXml + str8);
                                }
                            }
                            break;
                        }
                    case 0x12:
                    case 0x18:
                        {
                            XmlNodeList list = ((XmlElement)xnlItem[num2]).ChildNodes[1].ChildNodes;
                            XmlNodeList list3 = ((XmlElement)xnlItem[num2]).ChildNodes[2].ChildNodes;
                            builderArray[0].Append(str3 + "  ss:MergeAcross=\"" + Convert.ToString((int)((list.Count * list3.Count) - 1)) + "\">" + str7 + str + str8);
                            int count = list.Count;
                            for (int i = 0; i < count; i++)
                            {
                                builderArray[1].Append(((i == 0) ? str4 : str3) + "  ss:MergeAcross=\"" + Convert.ToString((int)(list3.Count - 1)) + "\">" + str7 + list[i].InnerXml + str8);
                                builderArray[2].Append(((i == 0) ? str5 : str3) + ">" + str7 + list3[0].InnerXml + str8);
                                for (int j = 1; j < list3.Count; j++)
                                {
                                    builderArray[2].Append(str3 + ">" + str7 + list3[j].InnerXml + str8);
                                }
                            }
                            break;
                        }
                }
            }
            // The second and third rows are written only when something was appended to them, so a
            // flat header stays as one row.
            string str9 = "<Row>" + builderArray[0].ToString() + "</Row>";
            if (builderArray[1].ToString() != "")
            {
                str9 = str9 + "<Row>" + builderArray[1].ToString() + "</Row>";
            }
            if (builderArray[2].ToString() != "")
            {
                str9 = str9 + "<Row>" + builderArray[2].ToString() + "</Row>";
            }
            return str9;
        }
    }
}
