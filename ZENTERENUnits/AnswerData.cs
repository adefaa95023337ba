/*
 * Reads, pages, filters and exports the answers of one survey, which are kept in a table named Z
 * plus the form ID, using the survey's published form XML to lay them out. The constructor finds
 * the form's owner, checks that the form is published and loads its form XML into xmlDoc.
 * getPageData and getSingleData turn a saved filter string into a WHERE clause with
 * analyzeCondition, then fill the query templates from getSQL or getSQL_SingleData.
 * getAnswerDataList and getSingleData wrap the rows as XML, while exportData builds an Excel XML
 * workbook from the field table of getExportDataField. getTableHead, getRowsIndex,
 * getTableColumnNum, getTableHeadRowNum and getTableBody must give each item type the same number
 * of columns, in the same field order, so that the cells line up under their headers.
 */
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
    /// Each instance serves the one survey fixed by its constructor. The instance methods that read
    /// xmlDoc, FID, DataNum or DataVersion expect the constructor to have found a published form,
    /// which isHasForm_ reports. The static members need only a condition string, a path or a
    /// DataTable.
    /// </summary>
    public class AnswerData : FileOption
    {
        /// <summary>
        /// Form ID; it names the answer table Z&lt;FID&gt; and the form file f&lt;FID&gt;.cs.
        /// </summary>
        private int FID;
        /// <summary>
        /// Copied from ZENTERENApp.Normal at construction; when it is false, nothing else is
        /// loaded.
        /// </summary>
        private bool isHasData;
        /// <summary>
        /// True only after both Form queries found the published form; it is set false on every
        /// early return.
        /// </summary>
        private bool isHasForm;
        /// <summary>
        /// Owner of the form: the uid passed in, or the one read from the Form table when 0 was
        /// passed.
        /// </summary>
        private int UID;
        /// <summary>
        /// Root is F; items are F/P/I, option lists are F/P/I/OG/O, and page functions such as
        /// FilterList and OptionCode sit under F/Expand/PageFunction.
        /// </summary>
        private XmlDocument xmlDoc = new XmlDocument();

        /// <summary>
        /// When ZENTERENApp.Normal is false, FID and UID stay at 0 and isHasForm is false. A uid of 0
        /// means the owner is looked up from the Form table. Otherwise the survey counts only when
        /// it is uid's and published, and its published form XML (f&lt;FID&gt;.cs in the owner's
        /// folder) is loaded into xmlDoc.
        /// </summary>
        public AnswerData(int fid, int uid)
        {
            // When this is false, no query is run, and FID and UID keep their default 0 while
            // xmlDoc stays an empty document.
            this.isHasData = ZENTERENApp.Normal;
            if (!this.isHasData)
            {
                this.isHasForm = false;
            }
            else
            {
                this.FID = fid;
                this.isHasForm = true;
                // The owner lookup takes the first Form row for this FID with EditStatus 2, and
                // the second query checks EditStatus 2 again, so a form in any other status is
                // never loaded.
                if (uid == 0)
                {
                    // FID is an int, so its text in this query holds only digits and a sign.
                    OleDbDataReader reader = SqlHelper.ExecuteReader("SELECT TOP 1 UID,FormName FROM Form WHERE FID=" + this.FID.ToString() + " AND EditStatus=2");
                    // The reader is closed on both branches; on no row the constructor returns
                    // with isHasForm false, UID still 0 and xmlDoc empty.
                    if (reader.Read())
                    {
                        uid = Convert.ToInt32(reader["UID"]);
                        // sFormName is filled only on this lookup path; with a nonzero uid it
                        // stays null.
                        this.sFormName = reader["FormName"].ToString();
                        this.isHasForm = true;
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
                // FID, UID and EditStatus are checked together, so a nonzero uid that does not own
                // the published form yields no row and the form counts as missing.
                DataTable dt = SqlHelper.Query("SELECT DataNum,DataVersion FROM Form WHERE FID=@FID AND UID=@UID AND EditStatus=2", new OleDbParameter[] { new OleDbParameter("@FID", this.FID), new OleDbParameter("@UID", this.UID) }).Tables[0];
                // On no row, the constructor returns before DataNum, DataVersion or the form XML
                // are set.
                if (dt.Rows.Count == 0)
                {
                    this.isHasForm = false;
                    return;
                }
                // DataNum and DataVersion are only echoed back as Root attributes by
                // getAnswerDataList and getSingleData.
                this.DataNum = Convert.ToInt32(dt.Rows[0]["DataNum"]);
                // A null DataVersion becomes -1, as in FormStatistics.
                this.DataVersion = Convert.IsDBNull(dt.Rows[0]["DataVersion"]) ? -1 : Convert.ToInt32(dt.Rows[0]["DataVersion"]);
                // The owner's folder comes from getUserServerPath with the owner's UID; the form
                // file and the filter stat files are named relative to it.
                this.sUserPath = this.getUserServerPath("a.htm", 1, this.UID);
                // A null XmlResolver stops LoadXml from fetching any external DTD or entity that
                // the form text names.
                this.xmlDoc.XmlResolver = null;
                // The file text is parsed with LoadXml, so text that is not well-formed XML makes
                // the constructor throw after isHasForm was set true.
                this.xmlDoc.LoadXml(this.readFile(this.sUserPath + @"\f" + this.FID.ToString() + ".cs"));
            }
        }

        /// <summary>
        /// Deletes the saved filter at position iFilter in the FilterList of form fid of user uid,
        /// then renumbers the stat files of the later filters so that stat&lt;fid&gt;_&lt;n&gt;
        /// still matches filter n. With four filters and iFilter 1: stat&lt;fid&gt;_1 is deleted,
        /// _2 becomes _1 and _3 becomes _2. It uses only its arguments, not this instance's FID or
        /// UID.
        /// </summary>
        public void updateFilter(int iFilter, int uid, int fid)
        {
            string userServerPath = this.getUserServerPath("a.htm", 1, uid);
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            // This loads by path with Load, unlike the constructor, which reads the text with
            // readFile and parses it with LoadXml.
            document.Load(userServerPath + @"\f" + fid.ToString() + ".cs");
            XmlNode xnFilterList = document.SelectSingleNode("F/Expand/PageFunction/FilterList");
            // The count is taken before the removal, so the loop below still reaches the last stat
            // file, whose index is the old count minus one.
            int iFilterCount = xnFilterList.ChildNodes.Count;
            xnFilterList.RemoveChild(xnFilterList.ChildNodes[iFilter]);
            // The edited document is written back under the same f<fid>.cs name before the stat
            // files are changed.
            this.createFile(userServerPath + @"\f" + fid.ToString() + ".cs", document.OuterXml);
            this.delFile(userServerPath + @"\stat" + fid.ToString() + "_" + iFilter + ".cs");
            // Renaming in ascending order frees each target name before it is used: _2 moves to _1
            // only after _1 was deleted, then _3 moves to the freed _2.
            for (int i = iFilter + 1; i < iFilterCount; i++)
            {
                this.changeFileName(userServerPath + @"\stat" + fid.ToString() + "_" + i.ToString() + ".cs", userServerPath + @"\stat" + fid.ToString() + "_" + Convert.ToString(i - 1) + ".cs");
            }
        }

        /// <summary>
        /// Turns a saved filter string into SQL text meant to follow "FROM Z&lt;FID&gt;". The
        /// string is segments split by '*': the first is "0" for AND, anything else for OR; each
        /// later one is "field|type|value|op". For example, "0*3|2|5|2*7|4|1,3|0" gives "(F3&gt;5)
        /// AND (F7=1 OR F7=3)". The returned pair holds the joined and plain forms chosen at the
        /// end.
        /// </summary>
        public static string[] analyzeCondition(string sCondition, bool isGetData)
        {
            StringBuilder builder = new StringBuilder();
            string[] aCondition = sCondition.Split(new char[] { '*' });
            string sFieldName = "";
            int iFieldIndex = 0;
            int iType = 0;
            string sField = "";
            // Operator lists indexed by item type; op in each segment picks the entry. Types 0 and
            // 1 use =, <>, Like and Not Like; types 2, 21 and 25 use =, <>, >, >=, <, <=; the
            // listed choice types use = and <> only.
            string[][] expressionArray = new string[28][];
            expressionArray[0] = expressionArray[1] = "=,<>,Like,Not Like".Split(new char[] { ',' });
            expressionArray[21] = expressionArray[25] = expressionArray[2] = "=,<>,>,>=,<,<=".Split(new char[] { ',' });
            expressionArray[4] = expressionArray[5] = expressionArray[6] = expressionArray[7] = expressionArray[8] = expressionArray[9] = expressionArray[10] = expressionArray[11] = expressionArray[15] = expressionArray[19] = expressionArray[20] = expressionArray[22] = expressionArray[26] = expressionArray[27] = "=,<>".Split(new char[] { ',' });
            bool isMemberCondition = false;
            // Slot 0 is reused to hold the joiner, so the loop starts at segment 1.
            aCondition[0] = (aCondition[0] == "0") ? " AND " : " OR ";
            for (int i = 1; i < aCondition.Length; i++)
            {
                string[] aPart = aCondition[i].Split(new char[] { '|' });
                // "name:index" form: the column is F plus the number after the colon, and the name
                // before it is not used in the SQL.
                if (aPart[0].IndexOf(":") > 0)
                {
                    sFieldName = aPart[0].Split(new char[] { ':' })[0];
                    iFieldIndex = Convert.ToInt32(aPart[0].Split(new char[] { ':' })[1]);
                    sField = "F" + iFieldIndex.ToString();
                }
                else
                {
                    sFieldName = aPart[0];
                    // A numeric field gives F<number>; any other text must pass toSqlFieldName,
                    // whose FormatException is not caught here and leaves analyzeCondition.
                    try
                    {
                        sField = "F" + Convert.ToInt32(sFieldName).ToString();
                    }
                    catch
                    {
                        sField = toSqlFieldName(sFieldName);
                    }
                }
                // A non-numeric type throws; a type with no case below adds only an empty pair of
                // parentheses.
                iType = Convert.ToInt32(aPart[1]);
                builder.Append("(");
                switch (iType)
                {
                    case 0:
                        // A type 0 condition refers to member columns, so it sets isMemberCondition,
                        // which switches the join below to INNER.
                        isMemberCondition = true;
                        switch (aPart[3])
                        {
                            case "0":
                            case "1":
                                // Op "0" or "1" picks = or <> from the list; the value is quoted
                                // with each single quote doubled, so "O'Neil" becomes 'O''Neil'.
                                builder.Append(sField + expressionArray[iType][Convert.ToInt32(aPart[3])] + "'" + aPart[2].Replace("'", "''") + "'");
                                break;

                            case "2":
                                // Ops 2 and 3 match the value anywhere in the text, as LIKE
                                // '%value%' and NOT LIKE '%value%'.
                                builder.Append(sField + " LIKE '%" + aPart[2].Replace("'", "''") + "%'");
                                break;

                            case "3":
                                builder.Append(sField + " NOT LIKE '%" + aPart[2].Replace("'", "''") + "%'");
                                break;
                        }
                        break;

                    case 1:
                        switch (aPart[3])
                        {
                            case "0":
                            case "1":
                                builder.Append(sField + expressionArray[iType][Convert.ToInt32(aPart[3])] + "'" + aPart[2].Replace("'", "''") + "'");
                                break;

                            case "2":
                                builder.Append(sField + " LIKE '%" + aPart[2].Replace("'", "''") + "%'");
                                break;

                            case "3":
                                builder.Append(sField + " NOT LIKE '%" + aPart[2].Replace("'", "''") + "%'");
                                break;
                        }
                        break;

                    case 2:
                    case 21:
                    case 25:
                        if (aPart[2] == "")
                        {
                            builder.Append(sField + expressionArray[iType][Convert.ToInt32(aPart[3])] + " IS NULL");
                        }
                        else
                        {
                            // The value is reprinted by toSqlNumber, so only a number reaches the
                            // SQL text; "5" with op 2 gives F3>5.
                            builder.Append(sField + expressionArray[iType][Convert.ToInt32(aPart[3])] + toSqlNumber(aPart[2]));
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
                        // A comma list of option IDs becomes one comparison per ID joined by OR
                        // inside this condition's parentheses: value "1,3" with op 0 gives (F7=1
                        // OR F7=3).
                        if (aPart[2] != "")
                        {
                            string[] aValue = aPart[2].Split(new char[] { ',' });
                            for (int j = 0; j < aValue.Length; j++)
                            {
                                builder.Append(sField + expressionArray[iType][Convert.ToInt32(aPart[3])] + toSqlNumber(aValue[j]));
                                if (j < (aValue.Length - 1))
                                {
                                    builder.Append(" OR ");
                                }
                            }
                        }
                        else
                        {
                            builder.Append(sField + expressionArray[iType][Convert.ToInt32(aPart[3])] + " IS NULL");
                        }
                        break;

                    case 8:
                    case 9:
                    case 10:
                    case 15:
                    case 20:
                        if (aPart[2] != "")
                        {
                            // Text-valued types compare the whole quoted value, with single quotes
                            // doubled.
                            builder.Append(sField + expressionArray[iType][Convert.ToInt32(aPart[3])] + "'" + aPart[2].Replace("'", "''") + "'");
                        }
                        else
                        {
                            builder.Append(sField + expressionArray[iType][Convert.ToInt32(aPart[3])] + " IS NULL");
                        }
                        break;
                }
                builder.Append(")");
                // The joiner goes only between conditions, never after the last.
                if (i < (aCondition.Length - 1))
                {
                    builder.Append(aCondition[0]);
                }
            }
            string sConditionSQL = builder.ToString();
            string[] aResult = new string[] { "", "" };
            // With isGetData the text always joins GUTable as G: INNER when a type 0 condition
            // needs member columns, else LEFT OUTER so answers without a member row stay. Slot 1
            // then holds the same join, or only the WHERE clause when no member column is used.
            if (isGetData)
            {
                if (isMemberCondition)
                {
                    aResult[0] = " AS Z INNER JOIN GUTable G ON Z.GUID=G.MID WHERE " + sConditionSQL + " ";
                    aResult[1] = aResult[0];
                }
                else
                {
                    aResult[0] = " AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID  WHERE " + sConditionSQL + " ";
                    aResult[1] = "  WHERE " + sConditionSQL + " ";
                }
                return aResult;
            }
            // Without isGetData both slots hold the same text: the INNER JOIN form for a member
            // condition, else only the WHERE clause.
            if (isMemberCondition)
            {
                aResult[0] = " AS Z INNER JOIN GUTable G ON Z.GUID=G.MID WHERE " + sConditionSQL + " ";
                aResult[1] = aResult[0];
                return aResult;
            }
            aResult[0] = "  WHERE " + sConditionSQL + " ";
            aResult[1] = aResult[0];
            return aResult;
        }

        /// <summary>
        /// Parses with the invariant culture and reprints, so the SQL always gets a plain decimal:
        /// "1e3" becomes "1000", "-2.50" stays "-2.50". Text that is not a number throws
        /// FormatException, which callers do not catch.
        /// </summary>
        private static string toSqlNumber(string sValue)
        {
            return decimal.Parse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts one word, or two words joined by one dot: "Status" and "G.MID" pass, while
        /// "G.MID,x" or "a b" throw FormatException.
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
            // iMaxExportNum caps how far back paging reaches; iRecordCount is not used further in
            // the export.
            DataTable dt = this.getPageData(iPageSize, iPageNo, isGetMemberInfo, sCondition, iMaxExportNum, out iRecordCount);
            // Items are taken in document order; their positions are the item indexes that
            // getExportDataField stores in column 3 of the field table.
            XmlNodeList xnlItem = this.xmlDoc.SelectNodes("F/P/I");
            // Field table columns: 0 the select or column name, 1 the item type (0 for fixed and
            // member fields), 2 the title, 3 the position in xnlItem.
            string[,] aField = this.getExportDataField(xnlItem);
            // The three member fields come last in the field table.
            string[] aFieldSort = new string[aField.GetLength(0) - (isGetMemberInfo ? 0 : 3)];
            for (int i = 0; i < aFieldSort.Length; i++)
            {
                // The export order is the table order, as index strings "0", "1", and so on.
                aFieldSort[i] = i.ToString();
                // Titles are escaped in place because getTableHead copies them into cell text
                // unchanged.
                aField[i, 2] = SecurityElement.Escape(aField[i, 2]);
            }
            // The option table has one slot per option ID up to the root OID attribute, so every
            // option's OID must be at most that value. With isUseOptionCode, the OptionCode text
            // fills column 1 with each option's code.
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
            // The 1-based start column of every exported field, which getTableHead writes as
            // ss:Index on the first lower-row cell of a group.
            int[] aRowsIndex = this.getRowsIndex(aFieldSort, aField, xnlItem);
            StringBuilder builder = new StringBuilder();
            // One style, s37 (vertically centered, wrapped text), is used by every cell of the
            // workbook.
            builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><?mso-application progid=\"Excel.Sheet\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Styles><Style ss:ID=\"s37\"><Alignment ss:Vertical=\"Center\" ss:WrapText=\"1\"/></Style></Styles>");
            builder.Append("<Worksheet ss:Name=\"F" + this.FID.ToString() + "\"><Table>");
            // The width counts each item's columns from getTableColumnNum plus one column for each
            // fixed or member field: with 10 items giving 20 columns and 19 exported fields, 20 +
            // 19 - 10 = 29.
            builder.Append(this.getTableHead(aFieldSort, aField, xnlItem, this.getTableHeadRowNum(aField, aFieldSort), this.getTableColumnNum(xnlItem) + aFieldSort.Length - xnlItem.Count, aRowsIndex));
            foreach (DataRow dr in dt.Rows)
            {
                // Column 1 of the option table holds the codes, column 0 the texts.
                builder.Append(this.getTableBody(aFieldSort, aField, xnlItem, dr, aOption, isUseOptionCode ? 1 : 0));
            }
            builder.Append("</Table></Worksheet>");
            // The sheets of IT 23 items follow the main sheet inside the same Workbook element.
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
            // analyzeCondition with isGetData always returns text starting " AS Z" with a GUTable
            // join, written to follow "FROM Z<FID>".
            string sWhere = (sCondition == "") ? "" : analyzeCondition(sCondition, true)[0];
            // The count uses the same filter as the page, so it is the number of matching answers,
            // not of all answers.
            iRecordCount = Convert.ToInt32(SqlHelper.GetSingle("SELECT COUNT(1) FROM Z" + this.FID.ToString() + sWhere));
            // iGetNum is how many of the newest answers the inner query takes; iTopNum is how many
            // of those form this page. With page size 20, page 3 and 45 matches: iGetNum = min(60,
            // 45) = 45, iTopNum = 45 - 40 = 5, so the page holds the 41st to 45th newest answers.
            // With iMaxNum 30 on page 2: iGetNum = 30, iTopNum = 10.
            int iGetNum = Math.Min(Math.Min(iPageSize * iPageNo, iRecordCount), iMaxNum);
            int iTopNum = iGetNum - (iPageSize * (iPageNo - 1));
            // A page past the end, such as page 4 in that example (45 - 60 = -15), returns a
            // DataTable with no rows and no columns.
            if (iTopNum <= 0)
            {
                return new DataTable();
            }
            // The member form query also carries a filter, since the filter brings its own member join.
            string sSQL = (isGetMemberInfo || (sWhere != "")) ? this.getSQL(true, isGetMemberInfo ? sMemberField.Split(new char[] { ',' }) : new string[0], sWhere) : this.getSQL(false, null, "");
            // Both counts are plain ints, so only digits replace the placeholders.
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
                    // EncodeLocalName turns characters not allowed in an XML name into _xHHHH_
                    // escapes, so any column name gives a valid element name.
                    string sName = XmlConvert.EncodeLocalName(dc.ColumnName);
                    // A database null prints as empty text, so a missing answer gives an empty
                    // element; values are escaped as element text.
                    builder.Append("<" + sName + ">" + SecurityElement.Escape(dr[dc].ToString()) + "</" + sName + ">");
                }
                builder.Append("</D>");
            }
            builder.Append("</DataList>");
            return builder.ToString();
        }

        /// <summary>
        /// Returns the text held by the first child node of the first filter whose MD5 attribute
        /// equals sFilter_MD5, or an empty string when no filter matches.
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
                    return childNodes[i].FirstChild.Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the filter elements as markup, without the FilterList element around them.
        /// </summary>
        public static string getFilterList(string sFormCsPath)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(sFormCsPath);
            return document.SelectSingleNode("F/Expand/PageFunction/FilterList").InnerXml;
        }

        /// <summary>
        /// True when the list has more than iFilterIndex filters: with 3 filters, indexes 0 to 2
        /// give true and 3 gives false; any negative index also gives true.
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

        /// <summary>
        /// Builds a comma-terminated list of the answer columns of every item under the P elements
        /// of xnl. An item with IID 3 and IT 5 adds "F3,F3_Input,"; a matrix of IT 18 or 24 adds
        /// F&lt;SIID&gt;_&lt;OID&gt; for every sub item and option pair. The result always ends
        /// with a comma when it is not empty.
        /// </summary>
        public string getField(XmlNodeList xnl)
        {
            StringBuilder builder = new StringBuilder();
            string sIID = "";
            string sSIID = "";
            for (int i = 0; i < xnl.Count; i++)
            {
                // Only P elements hold items; other siblings are skipped.
                if (xnl[i].Name != "P")
                {
                    continue;
                }
                XmlNodeList xnlItem = xnl[i].ChildNodes;
                for (int j = 0; j < xnlItem.Count; j++)
                {
                    XmlElement element = (XmlElement) xnlItem[j];
                    sIID = element.GetAttribute("IID");
                    XmlNodeList xnlChild;
                    XmlNodeList xnlOption;
                    // IT values with no case add no column.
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
                            builder.Append("F" + sIID + ",");
                            break;

                        case "5":
                        case "9":
                            builder.Append("F" + sIID + ",F" + sIID + "_Input,");
                            break;

                        case "26":
                        case "27":
                            builder.Append("F" + sIID + ",");
                            // IT 26 and 27 keep their options under the item's first child, and
                            // each option adds an input column named with its OID.
                            xnlChild = xnlItem[j].FirstChild.ChildNodes;
                            for (int k = 0; k < xnlChild.Count; k++)
                            {
                                builder.Append("F" + sIID + "_Input_" + ((XmlElement) xnlChild[k]).GetAttribute("OID") + ",");
                            }
                            break;

                        case "7":
                        case "15":
                        case "21":
                        case "22":
                            // These types keep their sub items under the item's second child; each
                            // sub item has its own column F<SIID>.
                            xnlChild = xnlItem[j].FirstChild.NextSibling.ChildNodes;
                            for (int k = 0; k < xnlChild.Count; k++)
                            {
                                builder.Append("F" + ((XmlElement) xnlChild[k]).GetAttribute("SIID") + ",");
                            }
                            break;

                        case "19":
                        case "20":
                            xnlChild = xnlItem[j].FirstChild.NextSibling.ChildNodes;
                            for (int k = 0; k < xnlChild.Count; k++)
                            {
                                string siid = ((XmlElement) xnlChild[k]).GetAttribute("SIID");
                                builder.Append("F" + siid + ",F" + siid + "_Input,");
                            }
                            break;

                        case "18":
                        case "24":
                            xnlChild = xnlItem[j].FirstChild.NextSibling.ChildNodes;
                            // The third child holds the options that, with the sub items, name one
                            // column per pair.
                            xnlOption = xnlItem[j].FirstChild.NextSibling.NextSibling.ChildNodes;
                            for (int k = 0; k < xnlChild.Count; k++)
                            {
                                sSIID = ((XmlElement) xnlChild[k]).GetAttribute("SIID");
                                for (int m = 0; m < xnlOption.Count; m++)
                                {
                                    builder.Append("F" + sSIID + "_" + ((XmlElement) xnlOption[m]).GetAttribute("OID") + ",");
                                }
                            }
                            break;
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Replacing the document changes what every export and list method reads, without changing
        /// FID or UID.
        /// </summary>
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

        /// <summary>
        /// Changing FID retargets the Z&lt;FID&gt; table and the sheet name, but does not reload
        /// xmlDoc.
        /// </summary>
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

        /// <summary>
        /// UID is only set here and by the constructor; no query in this class reads it after
        /// construction.
        /// </summary>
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

        /// <summary>
        /// False when ZENTERENApp.Normal was off or when either Form lookup found no row.
        /// </summary>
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
        /// <summary>
        /// Read from the Form row; only echoed in the Root element of the XML results.
        /// </summary>
        private int DataNum;
        /// <summary>
        /// -1 when the Form row holds a null.
        /// </summary>
        private int DataVersion;
        /// <summary>
        /// Set only when the constructor looked up the owner itself.
        /// </summary>
        private string sFormName;
        private string sFormXML;
        /// <summary>
        /// The owner's folder, as given by getUserServerPath in the constructor.
        /// </summary>
        private string sUserPath;
        /// <summary>
        /// Splitting on commas gives three select terms; the first renames G.MID to GGUID.
        /// getExportDataField lists the same three in the same order, which getPageData's result
        /// columns and getTableBody's renaming rely on.
        /// </summary>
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
            // int.MaxValue leaves only the page bounds and the record count to limit the rows.
            DataTable dt = this.getPageData(iPageSize, iPageNo, isGetMemberInfo, sCondition, int.MaxValue, out iRecordCount);
            // The form XML is inserted as markup, not escaped; the DataList part comes from
            // getDataListXML.
            return "<Root DataNum=\"" + this.DataNum.ToString() + "\" DataVersion=\"" + this.DataVersion.ToString() + "\" RecordCount=\"" + iRecordCount.ToString() + "\" PageSize=\"" + iPageSize.ToString() + "\" PageNo=\"" + iPageNo.ToString() + "\">" + (isGetItemInfo ? ("<ItemList>" + this.xmlDoc.DocumentElement.OuterXml + "</ItemList>") : "") + getDataListXML(dt) + "</Root>";
        }

        /// <summary>
        /// Returns the text after the first occurrence of sFeature up to the next comma: with
        /// sInput "a,7:3,9:1" and sFeature ",7:" it returns "3".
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
            int j = 0;
            int k = 0;
            StringBuilder builder = new StringBuilder();
            string sStringCell = "<Cell ss:StyleID=\"s37\"><Data ss:Type=\"String\">";
            string sCellEnd = "</Data></Cell>";
            XmlElement element = null;
            string strName = null;
            XmlNodeList xnlColumn = null;
            for (int i = 0; i < xnl.Count; i++)
            {
                element = (XmlElement) xnl[i];
                if (element.GetAttribute("IT") == "23")
                {
                    // The sheet is named by the item's IN attribute, escaped for the attribute
                    // value.
                    builder.Append("<Worksheet ss:Name=\"" + SecurityElement.Escape(element.GetAttribute("IN")) + "\"><Table><Row>");
                    strName = "F" + element.GetAttribute("IID");
                    // Column labels are the children of the item's first child, copied as markup.
                    xnlColumn = xnl[i].FirstChild.ChildNodes;
                    builder.Append(sStringCell + "ID" + sCellEnd);
                    for (j = 0; j < xnlColumn.Count; j++)
                    {
                        builder.Append(sStringCell + xnlColumn[j].InnerXml + sCellEnd);
                    }
                    builder.Append("</Row>");
                    j = 0;
                    while (j < dt.Rows.Count)
                    {
                        // Every row written for this answer starts with the answer's ID cell.
                        object[] aIDCell = new object[] { sStringCell, dt.Rows[j]["ID"].ToString(), sCellEnd };
                        // Each line of the answer becomes a row and each comma a new cell: ID 12
                        // with "a,b\nc,d" gives rows [12, a, b] and [12, c, d]. The text was
                        // already escaped by exportData, so it is not escaped again. A null answer
                        // gives one row holding the ID and one empty cell.
                        string[] aLine = new System.Text.RegularExpressions.Regex("\n").Split(dt.Rows[j][strName].ToString());
                        string sIDCell = string.Concat(aIDCell);
                        for (k = 0; k < aLine.Length; k++)
                        {
                            builder.Append("<Row>" + sIDCell + sStringCell + aLine[k].Replace(",", sCellEnd + sStringCell) + sCellEnd + "</Row>");
                        }
                        j++;
                    }
                    builder.Append("</Table></Worksheet>");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Builds an option table with ArrayLen slots indexed by option ID: column 0 holds the text
        /// of the option's first child node, column 1 its code. An OID of ArrayLen or more throws
        /// IndexOutOfRangeException, and slots with no option stay null.
        /// </summary>
        public string[,] getOption(XmlNodeList xnlOption, int ArrayLen, string sOptionCodeStr)
        {
            string[,] aOption = new string[ArrayLen, 2];
            for (int i = 0; i < xnlOption.Count; i++)
            {
                aOption[Convert.ToInt32(((XmlElement) xnlOption[i]).GetAttribute("OID")), 0] = xnlOption[i].FirstChild.Value;
            }
            if (sOptionCodeStr != "")
            {
                // The code list is "oid|code" pairs split by commas: "12|A,13|B" sets slot 12 to A
                // and slot 13 to B. An empty pair, such as the one after a trailing comma, is
                // skipped.
                string[] aOptionCode = sOptionCodeStr.Split(new char[] { ',' });
                string[] aPart = null;
                for (int j = 0; j < aOptionCode.Length; j++)
                {
                    aPart = aOptionCode[j].Split(new char[] { '|' });
                    if (aPart[0] != "")
                    {
                        aOption[Convert.ToInt32(aPart[0]), 1] = aPart[1];
                    }
                }
            }
            return aOption;
        }

        /// <summary>
        /// Adds up the export columns of all items from their counts in the SI, OS and SO
        /// attributes. The hexadecimal cases are the same item types written in decimal elsewhere:
        /// 0x11 is 17, 0x17 is 23, 0x1a is 26, 0x1b is 27. These counts must match getRowsIndex and
        /// getTableBody. For IT 20 with OS "1,2,3" and SI "4,5": (3 + 1) * 2 = 8 columns.
        /// </summary>
        public int getTableColumnNum(XmlNodeList xnl)
        {
            int iColumnNum = 0;
            int iType = 0;
            for (int i = 0; i < xnl.Count; i++)
            {
                // A missing or non-numeric IT attribute throws; a type with no case adds no
                // column.
                iType = Convert.ToInt32(((XmlElement) xnl[i]).GetAttribute("IT"));
                switch (iType)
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
                        iColumnNum++;
                        continue;

                    case 5:
                    case 0x1a:
                        iColumnNum += 2;
                        continue;

                    case 7:
                    case 0x15:
                    case 0x16:
                        // SI lists the sub item IDs, one column each.
                        iColumnNum += ((XmlElement)xnl[i]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        continue;

                    case 8:
                    case 10:
                        // OS lists the option IDs; each option of a multiple choice gets its own
                        // column.
                        iColumnNum += ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length;
                        continue;

                    case 9:
                        iColumnNum += ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length + 1;
                        continue;

                    case 12:
                        // A ranking of n options takes n columns per option, one for each rank: 3
                        // options give 9 columns.
                        iColumnNum += ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length * ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length;
                        continue;

                    case 20:
                        iColumnNum += (((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length + 1) * ((XmlElement)xnl[i]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        continue;

                    case 0x1b:
                        // Each option has a choice column and an input column.
                        iColumnNum += ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length * 2;
                        continue;

                    case 15:
                    case 0x10:
                        iColumnNum += ((XmlElement)xnl[i]).GetAttribute("OS").Split(new char[] { ',' }).Length * ((XmlElement)xnl[i]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        continue;

                    case 0x13:
                        // Each sub item has an option cell and an input cell.
                        iColumnNum += ((XmlElement)xnl[i]).GetAttribute("SI").Split(new char[] { ',' }).Length * 2;
                        continue;

                    case 0x12:
                    case 0x18:
                        // SO lists the options of each sub item; each sub item and option pair has
                        // its own column.
                        iColumnNum += ((XmlElement)xnl[i]).GetAttribute("SO").Split(new char[] { ',' }).Length * ((XmlElement)xnl[i]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        continue;
                }
            }
            return iColumnNum;
        }

        /// <summary>
        /// Returns how many header rows the export needs: 1 by default, 2 when any field has option
        /// or sub item labels under its title, and 3 as soon as a field needs a second label level.
        /// </summary>
        public int getTableHeadRowNum(string[,] aField, string[] aFieldSort)
        {
            int iRowNum = 1;
            int iType = 0;
            for (int i = 0; i < aFieldSort.Length; i++)
            {
                // aFieldSort holds row indexes into the aField table, and column 1 of that table
                // is the type.
                iType = Convert.ToInt32(aField[Convert.ToInt32(aFieldSort[i]), 1]);
                switch (iType)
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
                        // A two-row type does not lower an earlier result of 3, since that case
                        // has already returned.
                        iRowNum = 2;
                        break;

                    case 12:
                    case 15:
                    case 16:
                    case 18:
                    case 19:
                    case 20:
                    case 24:
                        // Returning at once is right because 3 is the most rows getTableHead
                        // builds; a single such field makes every column use three rows.
                        return 3;
                }
            }
            return iRowNum;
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
            // As in getPageData, the filter text always carries its own GUTable join.
            string sWhere = (sCondition == "") ? "" : analyzeCondition(sCondition, true)[0];
            // The member path is taken with no member columns added, so each D holds only the Z
            // table's columns.
            DataTable dt = SqlHelper.Query(this.getSQL_SingleData(true, new string[0], sWhere, iIndex, ID, sFinger)).Tables[0];
            // The count is a separate query over the same filter, run only when asked for.
            string sRecordCount = isGetRecordCount ? (" RecordCount=\"" + Convert.ToInt32(SqlHelper.GetSingle("SELECT COUNT(1) FROM Z" + this.FID.ToString() + sWhere)).ToString() + "\"") : "";
            return "<Root DataNum=\"" + this.DataNum.ToString() + "\" DataVersion=\"" + this.DataVersion.ToString() + "\"" + sRecordCount + "><ItemList>" + this.xmlDoc.DocumentElement.OuterXml + "</ItemList>" + getDataListXML(dt) + "</Root>";
        }

        /// <summary>
        /// Fills the paging template used by getPageData: the inner query takes the
        /// &lt;$GetNum$&gt; newest answers by ID, and the outer one keeps the &lt;$TopNum$&gt;
        /// lowest IDs among them, oldest first. With 45 newest and TopNum 5, the page is the 41st
        /// to 45th newest. For a member form the member fields are added after Z.*, and without a
        /// filter a LEFT OUTER JOIN to GUTable keeps answers that have no member row.
        /// </summary>
        public string getSQL(bool isMemberForm, string[] aMemberField, string sCondition)
        {
            string sSQL = "";
            if (!isMemberForm)
            {
                // Here sCondition must be a plain " WHERE ..." clause, since " AS Z" is added
                // before it.
                sSQL = "SELECT TOP <$TopNum$> * FROM (SELECT TOP <$GetNum$> Z.* FROM Z" + this.FID.ToString() + " AS Z" + sCondition + " ORDER BY ID DESC) T ORDER BY ID";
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
                    // For a member form a given sCondition must bring its own " AS Z" and GUTable
                    // join, as analyzeCondition's text does.
                    sCondition = "  AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID ";
                }
                sSQL = "SELECT TOP  <$TopNum$> * FROM (SELECT TOP <$GetNum$> Z.*" + builder.ToString() + " FROM Z" + this.FID.ToString() + "   " + sCondition + " ORDER BY ID DESC) T ORDER BY ID";
            }
            return sSQL;
        }

        /// <summary>
        /// Same as the other getSQL, but counted from the oldest: the inner query takes the
        /// &lt;$GetNum$&gt; oldest answers, and the outer one keeps the &lt;$TopNum$&gt; highest
        /// IDs among them, newest first. With GetNum 40 and TopNum 20, it returns the 21st to 40th
        /// oldest answers, the 40th first. isNotUse only selects this overload.
        /// </summary>
        public string getSQL(bool isMemberForm, string[] aMemberField, string sCondition, bool isNotUse)
        {
            string sSQL = "";
            if (!isMemberForm)
            {
                sSQL = "SELECT TOP <$TopNum$> * FROM (SELECT TOP <$GetNum$> Z.* FROM Z" + this.FID.ToString() + " AS Z" + sCondition + " ORDER BY ID ) T ORDER BY ID DESC";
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
                sSQL = "SELECT TOP  <$TopNum$> * FROM (SELECT TOP <$GetNum$> Z.*" + builder.ToString() + " FROM Z" + this.FID.ToString() + "   " + sCondition + " ORDER BY ID ) T ORDER BY ID DESC";
            }
            return sSQL;
        }

        /// <summary>
        /// Builds the query for one answer. Without the member form it is the iIndex-th newest:
        /// iIndex 3 over IDs 50, 49, 48 returns 48, and iIndex 0 returns no row. With the member
        /// form, ID &gt; 0 selects that ID directly, iIndex &gt; 0 works as above with the join,
        /// and otherwise the newest row is taken, filtered by Finger when there is no filter.
        /// </summary>
        public string getSQL_SingleData(bool isMemberForm, string[] aMemberField, string sCondition, int iIndex, int ID, string sFinger)
        {
            string sSQL = "";
            if (!isMemberForm)
            {
                sSQL = "SELECT TOP 1 * FROM (SELECT TOP " + iIndex.ToString() + " Z.* FROM Z" + this.FID.ToString() + " AS Z" + sCondition + " ORDER BY ID DESC) T ORDER BY ID";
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
                        // This join is built but not used, because the ID branch below queries the
                        // table directly.
                        sCondition = "  AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID WHERE ID=" + ID.ToString() + " ";
                    }
                    else if (iIndex > 0)
                    {
                        sCondition = "  AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID ";
                    }
                    else
                    {
                        // sFinger is quoted with each single quote doubled; null is treated as an
                        // empty string.
                        sCondition = "  AS Z LEFT OUTER JOIN GUTable AS G ON Z.GUID=G.MID WHERE Z.Finger='" + (sFinger ?? "").Replace("'", "''") + "'";
                    }
                }
                else
                {
                    // Given an ID, the filter is dropped: the row is fetched by ID alone, whether
                    // or not it matches.
                    if (ID > 0)
                    {
                        sCondition = "";
                    }
                }
                if (ID > 0)
                {
                    // Only Z's own columns come back here, without the member fields or the join.
                    sSQL = "SELECT TOP  1 *  FROM Z" + this.FID.ToString() + "   WHERE ID=" + ID.ToString();
                }
                else if (iIndex > 0)
                {
                    sSQL = "SELECT TOP  1 * FROM (SELECT TOP " + iIndex.ToString() + " Z.*" + builder.ToString() + " FROM Z" + this.FID.ToString() + "   " + sCondition + " ORDER BY ID DESC) T ORDER BY ID";
                }
                else
                {
                    // With a filter and no ID or index, the newest matching answer is returned,
                    // and sFinger is not used.
                    sSQL = "SELECT TOP 1 Z.*" + builder.ToString() + " FROM Z" + this.FID.ToString() + "   " + sCondition + " ORDER BY ID DESC";
                }
            }
            return sSQL;
        }

        /// <summary>
        /// Writes one worksheet Row for an answer, field by field in aFieldSort order. Each type
        /// must emit exactly as many cells as getRowsIndex and getTableColumnNum count for it, or
        /// the later cells shift out of their columns. Option IDs become texts, or codes when
        /// iOptionColumn is 1, through aOptionToValue.
        /// </summary>
        public string getTableBody(string[] aFieldSort, string[,] aField, XmlNodeList xnlItem, DataRow dr, string[,] aOptionToValue, int iOptionColumn)
        {
            StringBuilder builder = new StringBuilder();
            int iItemIndex = 0;
            int iType = 0;
            string sValue = null;
            string sInput = null;
            // Every cell uses style s37; Number cells are used only for numeric item values.
            string sStringCell = "<Cell ss:StyleID=\"s37\"><Data ss:Type=\"String\">";
            string sNumberCell = "<Cell ss:StyleID=\"s37\"><Data ss:Type=\"Number\">";
            string sCellEnd = "</Data></Cell>";
            string pattern = "\n";
            // The select term "G.MID AS GGUID" is renamed to GGUID, the name of its result column,
            // so the row lookup below can find it. The change is made in the shared field table,
            // so on later rows the loop finds nothing and does nothing.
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
                string sFieldName = aField[Convert.ToInt32(aFieldSort[j]), 0];
                iType = Convert.ToInt32(aField[Convert.ToInt32(aFieldSort[j]), 1]);
                // Fixed and member fields have type 0 and no item index, so iItemIndex keeps its
                // previous value for them and is not used.
                if (iType != 0)
                {
                    iItemIndex = Convert.ToInt32(aField[Convert.ToInt32(aFieldSort[j]), 3]);
                }
                try
                {
                    sValue = dr[aField[Convert.ToInt32(aFieldSort[j]), 0]].ToString();
                }
                catch (Exception)
                {
                    // A field missing from the row is written as missing, not as the previous
                    // field's value.
                    sValue = null;
                }
                switch (iType)
                {
                    case 0:
                    case 1:
                    case 3:
                    case 13:
                        // ^Null marks a column missing from the row; a database null prints as an
                        // empty cell.
                        builder.Append(sStringCell + ((sValue == null) ? "^Null" : sValue) + sCellEnd);
                        continue;

                    case 0x17:
                        // IT 23 gets a fixed text in the main sheet; its values are written to the
                        // item's own sheet by getItem23SheetTable.
                        builder.Append(sStringCell + "见附表" + sCellEnd);
                        continue;

                    case 2:
                    case 0x19:
                        // An empty value is written as an empty text cell, since an empty Number
                        // cell is not valid.
                        builder.Append(((sValue == "") ? sStringCell : sNumberCell) + ((sValue == null) ? "^Null" : sValue) + sCellEnd);
                        continue;

                    case 4:
                    case 5:
                    case 6:
                    case 11:
                    case 0x1a:
                        // The stored value is an option ID used as the index into the option
                        // table: with value "12" and iOptionColumn 0, the cell holds option 12's
                        // text. An empty value gives ^Null.
                        builder.Append(sStringCell + ((sValue == "") ? "^Null" : aOptionToValue[Convert.ToInt32(sValue), iOptionColumn]) + sCellEnd);
                        if ((iType == 5) || (iType == 0x1a))
                        {
                            // IT 5 and 26 also have an input column named F<IID>_Input.
                            sInput = dr[aField[Convert.ToInt32(aFieldSort[j]), 0] + "_Input"].ToString();
                            builder.Append(sStringCell + ((sInput == null) ? "^Null" : sInput) + sCellEnd);
                        }
                        continue;

                    case 7:
                    case 0x16:
                        {
                            // Each sub item listed in SI has its own column holding an option ID.
                            foreach (string sSubIID in ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' }))
                            {
                                sValue = dr["F" + sSubIID].ToString();
                                builder.Append(sStringCell + ((sValue == "") ? "^Null" : aOptionToValue[Convert.ToInt32(sValue), iOptionColumn]) + sCellEnd);
                            }
                            continue;
                        }
                    case 8:
                    case 9:
                    case 10:
                        {
                            // One cell per option in OS, filled when the answer lists that option.
                            // The answer is wrapped in commas before each test so that IDs match
                            // whole: with value "2,5" and OS "1,2,5", ",12," never matches 2, and
                            // the cells are empty, text 2, text 5.
                            string[] aOptionID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' });
                            for (int k = 0; k < aOptionID.Length; k++)
                            {
                                sValue = "," + sValue + ",";
                                if (sValue.IndexOf("," + aOptionID[k] + ",") >= 0)
                                {
                                    builder.Append(sStringCell + aOptionToValue[Convert.ToInt32(aOptionID[k]), iOptionColumn] + sCellEnd);
                                }
                                else
                                {
                                    builder.Append(sStringCell + sCellEnd);
                                }
                            }
                            if (iType != 9)
                            {
                                continue;
                            }
                            // IT 9 adds its input column after the option cells, reading
                            // F<IID>_Input.
                            sInput = dr[aField[Convert.ToInt32(aFieldSort[j]), 0] + "_Input"].ToString();
                            builder.Append(sStringCell + ((sValue == null) ? "^Null" : sInput) + sCellEnd);
                            continue;
                        }
                    case 0x1b:
                        {
                            // IT 27 writes two cells per option: the option and its input column
                            // F<IID>_Input_<OID>, or two empty cells when the option is not
                            // chosen.
                            string[] aOptionID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' });
                            for (int k = 0; k < aOptionID.Length; k++)
                            {
                                sValue = "," + sValue + ",";
                                if (sValue.IndexOf("," + aOptionID[k] + ",") >= 0)
                                {
                                    builder.Append(sStringCell + aOptionToValue[Convert.ToInt32(aOptionID[k]), iOptionColumn] + sCellEnd);
                                    builder.Append(sStringCell + dr[aField[Convert.ToInt32(aFieldSort[j]), 0] + "_Input_" + aOptionID[k]] + sCellEnd);
                                }
                                else
                                {
                                    builder.Append(sStringCell + sCellEnd + sStringCell + sCellEnd);
                                }
                            }
                            continue;
                        }
                    case 12:
                        {
                            // A ranking of n options writes n cells per option, with OK at the
                            // position of its rank. With OS "1,2,3" and ",2:1" in the value,
                            // option 2 writes OK, empty, empty. An empty value writes n * n empty
                            // cells, and an option without a usable rank writes n empty cells.
                            string[] aOptionID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' });
                            string[] aEmptyCell = new string[aOptionID.Length];
                            string[] aRankCell = new string[aOptionID.Length];
                            for (int k = 0; k < aOptionID.Length; k++)
                            {
                                aEmptyCell[k] = sStringCell + sCellEnd;
                            }
                            // The empty cells are joined by commas and split back for each option,
                            // which works because the cell text holds no comma, giving each option
                            // a fresh row of n empty cells.
                            string sEmptyCells = string.Join(",", aEmptyCell);
                            if (sValue == "")
                            {
                                for (int k = 0; k < aOptionID.Length; k++)
                                {
                                    builder.Append(string.Join("", aEmptyCell));
                                }
                                continue;
                            }
                            for (int k = 0; k < aOptionID.Length; k++)
                            {
                                aRankCell = sEmptyCells.Split(new char[] { ',' });
                                try
                                {
                                    // The rank is 1-based, so rank 1 fills position 0; a rank
                                    // outside 1 to n throws and is swallowed, leaving that
                                    // option's cells empty.
                                    aRankCell[Convert.ToInt32(this.getItem12OptionValue(sValue, "," + aOptionID[k] + ":")) - 1] = sStringCell + "OK" + sCellEnd;
                                }
                                catch
                                {
                                }
                                builder.Append(string.Join("", aRankCell));
                            }
                            continue;
                        }
                    case 15:
                        {
                            string[] aSubIID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' });
                            string[] aOptionID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' });
                            // One cell per sub item and option pair; each sub item's column holds
                            // a comma list of option IDs, wrapped in commas so IDs match whole.
                            for (int k = 0; k < aSubIID.Length; k++)
                            {
                                sValue = "," + dr["F" + aSubIID[k]].ToString() + ",";
                                for (int m = 0; m < aOptionID.Length; m++)
                                {
                                    if (sValue.IndexOf("," + aOptionID[m] + ",") >= 0)
                                    {
                                        builder.Append(sStringCell + aOptionToValue[Convert.ToInt32(aOptionID[m]), iOptionColumn] + sCellEnd);
                                    }
                                    else
                                    {
                                        builder.Append(sStringCell + sCellEnd);
                                    }
                                }
                            }
                            continue;
                        }
                    case 0x10:
                        {
                            string[] aSubIID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' });
                            string[] aOptionID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' });
                            if (sValue == "")
                            {
                                for (int k = 0; k < aSubIID.Length; k++)
                                {
                                    for (int m = 0; m < aOptionID.Length; m++)
                                    {
                                        builder.Append(sStringCell + sCellEnd);
                                    }
                                }
                            }
                            else
                            {
                                // The cells come from the value itself: line breaks become commas,
                                // the final character is dropped, and each comma starts a new
                                // cell. "a,b\nc,d\n" becomes "a,b,c,d," then "a,b,c,d", giving
                                // four cells.
                                sValue = Regex.Replace(sValue, pattern, ",");
                                sValue = sValue.Substring(0, sValue.Length - 1);
                                builder.Append(sStringCell + sValue.Replace(",", sCellEnd + sStringCell) + sCellEnd);
                            }
                            continue;
                        }
                    case 0x11:
                        // IT 17 writes the F<IID>_FileName column.
                        builder.Append(sStringCell + dr[aField[Convert.ToInt32(aFieldSort[j]), 0] + "_FileName"].ToString() + sCellEnd);
                        continue;

                    case 0x12:
                    case 0x18:
                        {
                            string[] aSubIID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' });
                            string[] aSubOptionID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SO").Split(new char[] { ',' });
                            for (int k = 0; k < aSubIID.Length; k++)
                            {
                                for (int m = 0; m < aSubOptionID.Length; m++)
                                {
                                    // Each pair column F<SIID>_<SOID> holds an option ID, turned
                                    // into its text or code, with an empty value written as ^Null.
                                    sValue = dr["F" + aSubIID[k] + "_" + aSubOptionID[m]].ToString();
                                    builder.Append(sStringCell + ((sValue == "") ? "^Null" : aOptionToValue[Convert.ToInt32(sValue), iOptionColumn]) + sCellEnd);
                                }
                            }
                            continue;
                        }
                    case 0x13:
                        {
                            foreach (string sSubIID in ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' }))
                            {
                                // For each sub item, the chosen option and then its input column
                                // F<SIID>_Input.
                                sValue = dr["F" + sSubIID].ToString();
                                builder.Append(sStringCell + ((sValue == "") ? "^Null" : aOptionToValue[Convert.ToInt32(sValue), iOptionColumn]) + sCellEnd);
                                builder.Append(sStringCell + dr["F" + sSubIID + "_Input"].ToString() + sCellEnd);
                            }
                            continue;
                        }
                    case 20:
                        {
                            string[] aSubIID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' });
                            string[] aOptionID = ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' });
                            for (int k = 0; k < aSubIID.Length; k++)
                            {
                                // Per sub item, one cell per option (filled when chosen) and then
                                // the sub item's input cell, which gives OS + 1 cells per sub
                                // item.
                                sValue = "," + dr["F" + aSubIID[k]].ToString() + ",";
                                for (int m = 0; m < aOptionID.Length; m++)
                                {
                                    if (sValue.IndexOf("," + aOptionID[m] + ",") >= 0)
                                    {
                                        builder.Append(sStringCell + aOptionToValue[Convert.ToInt32(aOptionID[m]), iOptionColumn] + sCellEnd);
                                    }
                                    else
                                    {
                                        builder.Append(sStringCell + sCellEnd);
                                    }
                                }
                                builder.Append(sStringCell + dr["F" + aSubIID[k] + "_Input"].ToString() + sCellEnd);
                            }
                            continue;
                        }
                    case 0x15:
                        {
                            foreach (string sSubIID in ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' }))
                            {
                                sValue = dr["F" + sSubIID].ToString();
                                // Each sub item's value is written as a Number, or as an empty
                                // text cell when it is empty.
                                builder.Append(((sValue == "") ? sStringCell : sNumberCell) + sValue + sCellEnd);
                            }
                            continue;
                        }
                }
            }
            return ("<Row>" + builder.ToString() + "</Row>");
        }

        /// <summary>
        /// Builds the export's field table in a fixed order: the six answer fields ID, GUID, IP,
        /// SUBMITTIME, Point and AnswerTime, then one row per item in xnl, then the three member
        /// fields. Fixed and member fields have type 0, so getTableBody writes them as text. With 2
        /// items the table has 11 rows, and row 6 is the first item, named F&lt;IID&gt;.
        /// </summary>
        public string[,] getExportDataField(XmlNodeList xnl)
        {
            int index = 0;
            ArrayList alSelectName = new ArrayList();
            ArrayList alTitle = new ArrayList();
            ArrayList alType = new ArrayList();
            ArrayList alItemIndex = new ArrayList();
            string[] aFixedField = "ID,GUID,IP,SUBMITTIME,Point,AnswerTime".Split(new char[] { ',' });
            // The six titles pair with aFixedField by position, so both lists must keep the same
            // length and order.
            string[] aFixedTitle = "ID,答卷会员ID,IP,提交时间,得分,回答用时".Split(new char[] { ',' });
            index = 0;
            while (index < aFixedField.Length)
            {
                alSelectName.Add(aFixedField[index]);
                alTitle.Add(aFixedTitle[index]);
                alType.Add("0");
                // For fixed fields column 3 holds their own position, which type 0 never uses.
                alItemIndex.Add(index.ToString());
                index++;
            }
            index = 0;
            while (index < xnl.Count)
            {
                XmlElement element = (XmlElement)xnl[index];
                alSelectName.Add("F" + element.GetAttribute("IID"));
                alTitle.Add(element.GetAttribute("IN"));
                alType.Add(element.GetAttribute("IT"));
                // For items column 3 is the position in xnl that the header and body methods use
                // to reach the item element.
                alItemIndex.Add(index.ToString());
                index++;
            }
            // Same terms and order as sMemberField; exportData drops these last three rows when no
            // member info is wanted.
            string[] aMemberField = "G.MID AS GGUID,GUUserName,Status".Split(new char[] { ',' });
            string[] aMemberTitle = "会员ID,用户名,状态".Split(new char[] { ',' });
            index = 0;
            while (index < aMemberField.Length)
            {
                alSelectName.Add(aMemberField[index]);
                alTitle.Add(aMemberTitle[index]);
                alType.Add("0");
                // Member fields have no item, so their item index is an empty string.
                alItemIndex.Add("");
                index++;
            }
            string[,] aField = new string[alSelectName.Count, 4];
            for (index = 0; index < alSelectName.Count; index++)
            {
                aField[index, 0] = alSelectName[index].ToString();
                aField[index, 1] = alType[index].ToString();
                aField[index, 2] = alTitle[index].ToString();
                aField[index, 3] = alItemIndex[index].ToString();
            }
            return aField;
        }

        /// <summary>
        /// Returns the 1-based start column of each exported field. Every field type adds the
        /// column count that getTableBody writes for it: the six fixed fields take columns 1 to 6,
        /// an IT 5 item next starts at 7, and the field after it at 9.
        /// </summary>
        public int[] getRowsIndex(string[] aFieldSort, string[,] aField, XmlNodeList xnlItem)
        {
            int[] aRowsIndex = new int[aFieldSort.Length];
            int iType = 0;
            int iColumn = 1;
            int iItemIndex = 0;
            for (int i = 0; i < aFieldSort.Length; i++)
            {
                iType = Convert.ToInt32(aField[Convert.ToInt32(aFieldSort[i]), 1]);
                if (iType != 0)
                {
                    iItemIndex = Convert.ToInt32(aField[Convert.ToInt32(aFieldSort[i]), 3]);
                }
                // The start is stored before the count is added, so it is the field's first
                // column.
                aRowsIndex[i] = iColumn;
                switch (iType)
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
                        iColumn++;
                        break;

                    case 5:
                    case 0x1a:
                        iColumn += 2;
                        break;

                    case 7:
                    case 0x15:
                    case 0x16:
                        iColumn += ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        break;

                    case 8:
                    case 10:
                        iColumn += ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' }).Length;
                        break;

                    case 9:
                        iColumn += ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' }).Length + 1;
                        break;

                    case 12:
                        // Same counts as getTableColumnNum, here for one item: n options of a
                        // ranking take n * n columns.
                        iColumn += ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' }).Length * ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' }).Length;
                        break;

                    case 20:
                        iColumn += (((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' }).Length + 1) * ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        break;

                    case 0x1b:
                        iColumn += ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' }).Length * 2;
                        break;

                    case 15:
                    case 0x10:
                        iColumn += ((XmlElement)xnlItem[iItemIndex]).GetAttribute("OS").Split(new char[] { ',' }).Length * ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                        break;

                    case 0x13:
                        iColumn += ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' }).Length * 2;
                        break;

                    case 0x12:
                    case 0x18:
                        {
                            iColumn += ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SO").Split(new char[] { ',' }).Length * ((XmlElement)xnlItem[iItemIndex]).GetAttribute("SI").Split(new char[] { ',' }).Length;
                            break;
                        }
                }
            }
            return aRowsIndex;
        }

        /// <summary>
        /// Builds up to three header rows. A single-column field spans all rows with MergeDown. A
        /// grouped field puts its title on the first row and its parts on the lower rows. Part
        /// labels are copied as markup (InnerXml), so they stay escaped.
        /// </summary>
        public string getTableHead(string[] aFieldSort, string[,] aField, XmlNodeList xnlItem, int iTableHeadRowsNum, int iTableColumnNum, int[] aRowsIndex)
        {
            StringBuilder builder = new StringBuilder();
            int iType = 0;
            int iItemIndex = 0;
            // One builder per header row; the second and third are only written when some field
            // added cells to them.
            StringBuilder[] aRow = new StringBuilder[] { new StringBuilder(), new StringBuilder(), new StringBuilder() };
            for (int x = 0; x < aFieldSort.Length; x++)
            {
                string sFieldIndex = aFieldSort[x];
                iType = Convert.ToInt32(aField[Convert.ToInt32(sFieldIndex), 1]);
                string sTitle = aField[Convert.ToInt32(sFieldIndex), 2];
                if (iType != 0)
                {
                    iItemIndex = Convert.ToInt32(aField[Convert.ToInt32(sFieldIndex), 3]);
                }
                string sCellStart = "<Cell ss:StyleID=\"s37\" ";
                string sIndexedCellStart = "<Cell ss:StyleID=\"s37\" ";
                string sRow3IndexedCellStart = "<Cell ss:StyleID=\"s37\" ";
                string str6 = "<Cell ss:StyleID=\"s37\" ";
                string sDataStart = "<Data ss:Type=\"String\">";
                string sCellEnd = "</Data></Cell>";
                // The first lower-row cell of a group carries ss:Index, because the cells to its
                // left on that row are covered by cells merged down from the first row.
                sIndexedCellStart = sCellStart + " ss:Index=\"" + Convert.ToString(aRowsIndex[x]) + "\"";
                sRow3IndexedCellStart = sCellStart + " ss:Index=\"" + Convert.ToString(aRowsIndex[x]) + "\"";
                switch (iType)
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
                        // A one-column field spans all header rows: with 3 rows, MergeDown is 2;
                        // with 1 row, no merge.
                        aRow[0].Append(sCellStart + ((iTableHeadRowsNum == 1) ? "" : ("ss:MergeDown=\"" + Convert.ToString(iTableHeadRowsNum - 1) + "\"")) + ">" + sDataStart + sTitle + sCellEnd);
                        break;

                    case 5:
                    case 0x1a:
                        // With three header rows the title is merged down one row, so the two part
                        // labels land on the last row.
                        aRow[0].Append(sCellStart + ((iTableHeadRowsNum == 2) ? "" : "ss:MergeDown=\"1\"") + " ss:MergeAcross=\"1\">" + sDataStart + sTitle + sCellEnd);
                        aRow[iTableHeadRowsNum - 1].Append(sIndexedCellStart + ">" + sDataStart + "选项" + sCellEnd + sCellStart + ">" + sDataStart + "输入项" + sCellEnd);
                        break;

                    case 7:
                    case 0x15:
                    case 0x16:
                        {
                            // Sub item labels sit under the item's second child; the title spans
                            // one column per sub item.
                            XmlNodeList xnlSubItem = ((XmlElement)xnlItem[iItemIndex]).ChildNodes[1].ChildNodes;
                            aRow[0].Append(sCellStart + ((iTableHeadRowsNum == 2) ? "" : "ss:MergeDown=\"1\"") + " ss:MergeAcross=\"" + Convert.ToString(xnlSubItem.Count - 1) + "\">" + sDataStart + sTitle + sCellEnd);
                            aRow[iTableHeadRowsNum - 1].Append(sIndexedCellStart + ">" + sDataStart + xnlSubItem[0].InnerXml + sCellEnd);
                            for (int i = 1; i < xnlSubItem.Count; i++)
                            {
                                aRow[iTableHeadRowsNum - 1].Append(sCellStart + ">" + sDataStart + xnlSubItem[i].InnerXml + sCellEnd);
                            }
                            break;
                        }
                    case 8:
                    case 10:
                        {
                            // Option labels sit under the first child, one column each.
                            XmlNodeList xnlOption = ((XmlElement)xnlItem[iItemIndex]).FirstChild.ChildNodes;
                            aRow[0].Append(sCellStart + ((iTableHeadRowsNum == 2) ? "" : "ss:MergeDown=\"1\"") + " ss:MergeAcross=\"" + Convert.ToString(xnlOption.Count - 1) + "\">" + sDataStart + sTitle + sCellEnd);
                            aRow[iTableHeadRowsNum - 1].Append(sIndexedCellStart + ">" + sDataStart + xnlOption[0].InnerXml + sCellEnd);
                            for (int i = 1; i < xnlOption.Count; i++)
                            {
                                aRow[iTableHeadRowsNum - 1].Append(sCellStart + ">" + sDataStart + xnlOption[i].InnerXml + sCellEnd);
                            }
                            break;
                        }
                    case 0x1b:
                        {
                            XmlNodeList xnlOption = ((XmlElement)xnlItem[iItemIndex]).FirstChild.ChildNodes;
                            // Each option is followed by an input column, so the title spans 2n
                            // columns: MergeAcross 2n - 1.
                            aRow[0].Append(sCellStart + ((iTableHeadRowsNum == 2) ? "" : "ss:MergeDown=\"1\"") + " ss:MergeAcross=\"" + Convert.ToString((xnlOption.Count * 2) - 1) + "\">" + sDataStart + sTitle + sCellEnd);
                            aRow[iTableHeadRowsNum - 1].Append(sIndexedCellStart + ">" + sDataStart + xnlOption[0].InnerXml + sCellEnd + sCellStart + ">" + sDataStart + "输入项" + sCellEnd);
                            for (int i = 1; i < xnlOption.Count; i++)
                            {
                                aRow[iTableHeadRowsNum - 1].Append(sCellStart + ">" + sDataStart + xnlOption[i].InnerXml + sCellEnd + sCellStart + ">" + sDataStart + "输入项" + sCellEnd);
                            }
                            break;
                        }
                    case 9:
                        {
                            XmlNodeList xnlOption = ((XmlElement)xnlItem[iItemIndex]).FirstChild.ChildNodes;
                            // n options plus one input column give n + 1 cells, so MergeAcross is
                            // n.
                            aRow[0].Append(sCellStart + ((iTableHeadRowsNum == 2) ? "" : "ss:MergeDown=\"1\"") + " ss:MergeAcross=\"" + Convert.ToString(xnlOption.Count) + "\">" + sDataStart + sTitle + sCellEnd);
                            aRow[iTableHeadRowsNum - 1].Append(sIndexedCellStart + ">" + sDataStart + xnlOption[0].InnerXml + sCellEnd);
                            for (int i = 1; i < xnlOption.Count; i++)
                            {
                                aRow[iTableHeadRowsNum - 1].Append(sCellStart + ">" + sDataStart + xnlOption[i].InnerXml + sCellEnd);
                            }
                            aRow[iTableHeadRowsNum - 1].Append(sCellStart + ">" + sDataStart + "输入项" + sCellEnd);
                            break;
                        }
                    case 12:
                        {
                            XmlNodeList xnlOption = ((XmlElement)xnlItem[iItemIndex]).FirstChild.ChildNodes;
                            // These types write straight into the second and third rows;
                            // getTableHeadRowNum returns 3 whenever one is present, so those rows
                            // exist.
                            aRow[0].Append(sCellStart + " ss:MergeAcross=\"" + Convert.ToString((xnlOption.Count * xnlOption.Count) - 1) + "\">" + sDataStart + sTitle + sCellEnd);
                            int count = xnlOption.Count;
                            for (int i = 0; i < count; i++)
                            {
                                // Each option label spans n columns on the second row, and the
                                // third row numbers the ranks 1 to n under it, after a fixed label
                                // text.
                                aRow[1].Append(((i == 0) ? sIndexedCellStart : sCellStart) + " ss:MergeAcross=\"" + Convert.ToString(count - 1) + "\">" + sDataStart + xnlOption[i].InnerXml + sCellEnd);
                                aRow[2].Append(((i == 0) ? sRow3IndexedCellStart : sCellStart) + ">" + sDataStart + "排列1" + sCellEnd);
                                for (int j = 2; j <= count; j++)
                                {
                                    aRow[2].Append(sCellStart + ">" + sDataStart + "排列" + j.ToString() + sCellEnd);
                                }
                            }
                            break;
                        }
                    case 15:
                        {
                            XmlNodeList xnlSubItem = ((XmlElement)xnlItem[iItemIndex]).ChildNodes[1].ChildNodes;
                            XmlNodeList xnlOption = ((XmlElement)xnlItem[iItemIndex]).ChildNodes[0].ChildNodes;
                            // The title spans one column per sub item and option pair, sub items
                            // on the second row, options repeated under each on the third.
                            aRow[0].Append(sCellStart + "  ss:MergeAcross=\"" + Convert.ToString((xnlSubItem.Count * xnlOption.Count) - 1) + "\">" + sDataStart + sTitle + sCellEnd);
                            int count = xnlSubItem.Count;
                            for (int i = 0; i < count; i++)
                            {
                                aRow[1].Append(((i == 0) ? sIndexedCellStart : sCellStart) + "  ss:MergeAcross=\"" + Convert.ToString(xnlOption.Count - 1) + "\">" + sDataStart + xnlSubItem[i].InnerXml + sCellEnd);
                                aRow[2].Append(((i == 0) ? sRow3IndexedCellStart : sCellStart) + ">" + sDataStart + xnlOption[0].InnerXml + sCellEnd);
                                for (int j = 1; j < xnlOption.Count; j++)
                                {
                                    aRow[2].Append(sCellStart + ">" + sDataStart + xnlOption[j].InnerXml + sCellEnd);
                                }
                            }
                            break;
                        }
                    case 19:
                        {
                            XmlNodeList xnlSubItem = ((XmlElement)xnlItem[iItemIndex]).ChildNodes[1].ChildNodes;
                            // Two columns per sub item, option and input, labeled on the third
                            // row.
                            aRow[0].Append(sCellStart + "  ss:MergeAcross=\"" + Convert.ToString((xnlSubItem.Count * 2) - 1) + "\">" + sDataStart + sTitle + sCellEnd);
                            aRow[1].Append(sIndexedCellStart + "  ss:MergeAcross=\"1\">" + sDataStart + xnlSubItem[0].InnerXml + sCellEnd);
                            aRow[2].Append(sRow3IndexedCellStart + ">" + sDataStart + "选项" + sCellEnd + sCellStart + ">" + sDataStart + "输入项" + sCellEnd);
                            for (int i = 1; i < xnlSubItem.Count; i++)
                            {
                                aRow[1].Append(sCellStart + "  ss:MergeAcross=\"1\">" + sDataStart + xnlSubItem[i].InnerXml + sCellEnd);
                                aRow[2].Append(sCellStart + ">" + sDataStart + "选项" + sCellEnd + sCellStart + ">" + sDataStart + "输入项" + sCellEnd);
                            }
                            break;
                        }
                    case 20:
                        {
                            XmlNodeList xnlSubItem = ((XmlElement)xnlItem[iItemIndex]).ChildNodes[1].ChildNodes;
                            XmlNodeList xnlOption = ((XmlElement)xnlItem[iItemIndex]).ChildNodes[0].ChildNodes;
                            // Each sub item spans its options plus an input column: MergeAcross is
                            // OS on the second row, and SI * (OS + 1) - 1 for the title.
                            aRow[0].Append(sCellStart + " ss:MergeAcross=\"" + Convert.ToString((xnlSubItem.Count * (xnlOption.Count + 1)) - 1) + "\">" + sDataStart + sTitle + sCellEnd);
                            int count = xnlSubItem.Count;
                            for (int i = 0; i < count; i++)
                            {
                                aRow[1].Append(((i == 0) ? sIndexedCellStart : sCellStart) + " ss:MergeAcross=\"" + Convert.ToString(xnlOption.Count) + "\">" + sDataStart + xnlSubItem[i].InnerXml + sCellEnd);
                                aRow[2].Append(((i == 0) ? sRow3IndexedCellStart : sCellStart) + ">" + sDataStart + xnlOption[0].InnerXml + sCellEnd);
                                for (int j = 1; j < xnlOption.Count; j++)
                                {
                                    aRow[2].Append(sCellStart + ">" + sDataStart + xnlOption[j].InnerXml + sCellEnd);
                                }
                                aRow[2].Append(sCellStart + ">" + sDataStart + "输入项" + sCellEnd);
                            }
                            break;
                        }
                    case 0x10:
                        {
                            XmlNodeList xnlSubItem = ((XmlElement)xnlItem[iItemIndex]).ChildNodes[1].ChildNodes;
                            XmlNodeList xnlOption = ((XmlElement)xnlItem[iItemIndex]).ChildNodes[0].ChildNodes;
                            aRow[0].Append(sCellStart + "  ss:MergeAcross=\"" + Convert.ToString((xnlSubItem.Count * xnlOption.Count) - 1) + "\">" + sDataStart + sTitle + sCellEnd);
                            int count = xnlSubItem.Count;
                            for (int i = 0; i < count; i++)
                            {
                                aRow[1].Append(((i == 0) ? sIndexedCellStart : sCellStart) + "  ss:MergeAcross=\"" + Convert.ToString(xnlOption.Count - 1) + "\">" + sDataStart + xnlSubItem[i].InnerXml + sCellEnd);
                                aRow[2].Append(((i == 0) ? sRow3IndexedCellStart : sCellStart) + ">" + sDataStart + xnlOption[0].InnerXml + sCellEnd);
                                for (int j = 1; j < xnlOption.Count; j++)
                                {
                                    aRow[2].Append(sCellStart + ">" + sDataStart + xnlOption[j].InnerXml + sCellEnd);
                                }
                            }
                            break;
                        }
                    case 0x12:
                    case 0x18:
                        {
                            XmlNodeList xnlSubItem = ((XmlElement)xnlItem[iItemIndex]).ChildNodes[1].ChildNodes;
                            // These types read their options from the item's third child, as
                            // getField does.
                            XmlNodeList xnlOption = ((XmlElement)xnlItem[iItemIndex]).ChildNodes[2].ChildNodes;
                            aRow[0].Append(sCellStart + "  ss:MergeAcross=\"" + Convert.ToString((xnlSubItem.Count * xnlOption.Count) - 1) + "\">" + sDataStart + sTitle + sCellEnd);
                            int count = xnlSubItem.Count;
                            for (int i = 0; i < count; i++)
                            {
                                aRow[1].Append(((i == 0) ? sIndexedCellStart : sCellStart) + "  ss:MergeAcross=\"" + Convert.ToString(xnlOption.Count - 1) + "\">" + sDataStart + xnlSubItem[i].InnerXml + sCellEnd);
                                aRow[2].Append(((i == 0) ? sRow3IndexedCellStart : sCellStart) + ">" + sDataStart + xnlOption[0].InnerXml + sCellEnd);
                                for (int j = 1; j < xnlOption.Count; j++)
                                {
                                    aRow[2].Append(sCellStart + ">" + sDataStart + xnlOption[j].InnerXml + sCellEnd);
                                }
                            }
                            break;
                        }
                }
            }
            // The first row is always written; empty lower rows are left out so the header has as
            // many rows as the fields used.
            string sResult = "<Row>" + aRow[0].ToString() + "</Row>";
            if (aRow[1].ToString() != "")
            {
                sResult = sResult + "<Row>" + aRow[1].ToString() + "</Row>";
            }
            if (aRow[2].ToString() != "")
            {
                sResult = sResult + "<Row>" + aRow[2].ToString() + "</Row>";
            }
            return sResult;
        }
    }
}
