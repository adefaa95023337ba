/*
 * Builds and caches a cross-tabulation between two items of a form: for each option of a row item
 * it counts or summarises the stored answers of a column item by querying the data table Z{FID}.
 * The constructor checks the application flag and reads DataNum and DataVersion for the form. Only
 * when a matching Form row exists does it load the form schema XML and the per-user cache file.
 * getIntersectAna looks the item pair up in that cache, and on a miss it calls doIntersectAna,
 * which finds both items with fromIIDgetNode, picks a query shape from the column item's type and
 * returns an <I> element as text. That element is appended to the cache, the whole cache is
 * written back, and the cache is emptied on load when its stored DataVersion differs from the
 * form's.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Xml;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security;
using System.IO;
namespace ZENTERENUnits
{
	/// <summary>
	/// createFile comes from FileOption; reads and writes of the cache file both go through the
	/// same path built from UID and FID.
	/// </summary>
	public  class IntersectAna:FileOption
    {
        #region 属性

        /// <summary>
        /// Form identifier: it selects the Form row, names the data table Z{FID} and names the
        /// cache file intersect_{FID}.cs.
        /// </summary>
        private int FID;
        /// <summary>
        /// Owner identifier, used in the Form query, the schema file lookup and the cache directory
        /// path.
        /// </summary>
        private int UID;
        private int Row;
        private int Column;

        /// <summary>
        /// Copied from the Form row and written onto the cache root element; a DataVersion mismatch
        /// on load empties the cached results.
        /// </summary>
        private int DataNum;
        private int DataVersion;

        /// <summary>
        /// True only when getFormInfo found a matching Form row. The schema and cache documents are
        /// loaded only in that case, and doIntersectAna and getIntersectAna read them.
        /// </summary>
        public bool isHasForm_
        {
            get { return isHasForm; }
        }
        private bool isHasForm;
        public bool isHasData_
        {
            get { return isHasData; }
        }
        //有无报表
        private bool isHasData;
        #endregion
        #region 表间分析XML

        //报表格式XML
        private XmlDocument xmlFormSchema = new XmlDocument();
        //表间
        private XmlDocument xmlIntersect = new XmlDocument();
        #endregion

        public IntersectAna(int fid, int uid, int row, int column)
        { 
            // When the application flag is false the object stays empty: the ids stay zero and
            // neither XML document is loaded.
            this.isHasData = ZENTERENApp.Normal;
            if (!this.isHasData)
            {
                this.isHasForm = false;
                return;
            }

            this.FID = fid;
            this.UID = uid;
            this.Row = row;
            this.Column = column;

            // Slot 2 acts as a found flag. With no matching row getFormInfo leaves all three slots
            // at 0, so DataNum and DataVersion become 0 and nothing is loaded.
            int[] FormInfo = this.getFormInfo();
            this.DataNum = FormInfo[0];
            this.DataVersion = FormInfo[1];
            if (FormInfo[2] == 1)
                this.isHasForm = true;
            else
                this.isHasForm = false;
              if (this.isHasForm)
           {
               //采用读文件方式读XML报表格式内容
               ZENTERENFormXML zenterenFormXML = new ZENTERENFormXML();
               // The schema text is parsed whole; fromIIDgetNode later expects its second
               // top-level node to hold P/I item elements.
               this.xmlFormSchema.LoadXml(zenterenFormXML.getFormXMLFromFile(UID, FID));
               this.xmlIntersect = this.loadIntersectXMLFile();
            }

        }
        /// <summary>
        /// Returns {DataNum, DataVersion, found} from the first Form row with this FID and UID and
        /// EditStatus 2. The ids are concatenated into the SQL as integers.
        /// </summary>
        public int[] getFormInfo()
        {
            int[] FormInfo = new int[3];
            OleDbDataReader drFormInfo = SqlHelper.ExecuteReader("SELECT TOP 1 DataNum,DataVersion FROM Form WHERE FID=" + this.FID + " AND UID=" + this.UID + " AND EditStatus=2");
            if (drFormInfo.Read())
            {
                FormInfo[0] = Convert.ToInt32(drFormInfo[0]);
                FormInfo[1] = Convert.ToInt32(drFormInfo[1]);
                FormInfo[2] = 1;
            }
            drFormInfo.Close();
            return FormInfo;
        }
        #region 表间分析操作
        /// <summary>
        /// Both IIDs must exist in the schema, because fromIIDgetNode returns null for an unknown
        /// IID and the attribute reads below run on the result. The query shape depends only on the
        /// column item's type, and the row item's type only chooses how each row option filters the
        /// data.
        /// </summary>
        public string doIntersectAna(int iRowIID, int iColumnIID)
        {
            StringBuilder sbIntersect = new StringBuilder();
            XmlNode xnRowItem = this.fromIIDgetNode(iRowIID);
            XmlNode xnColumnItem = this.fromIIDgetNode(iColumnIID);
            XmlElement xeRowItem = (XmlElement)xnRowItem;
            XmlElement xeColumnItem = (XmlElement)xnColumnItem;
            int RowIT = Convert.ToInt32(xeRowItem.GetAttribute("IT"));
            int ColumnIT = Convert.ToInt32(xeColumnItem.GetAttribute("IT"));
            string sRowIID = xeRowItem.GetAttribute("IID");
            string sColumnIID = xeColumnItem.GetAttribute("IID");
            int iRowNodeCount = 0;
            int iColumnNodeCount = 0;
            int iDataRow = 0;
            int iSubItem = 0;

            // The ID attribute joins the two IIDs; for example, row 3 and column 7 give '3_7',
            // which is the key getIntersectAna searches the cache for. Names are escaped, but the
            // IIDs and types are inserted raw.
            sbIntersect.Append("<I ID='" + sRowIID + "_" + sColumnIID + "' IIDRow='" + sRowIID + "' IIDCol='" + sColumnIID + "'  ITRow='" + RowIT + "'   ITCol='" + ColumnIT + "' INRow='" + SecurityElement.Escape(xeRowItem.GetAttribute("IN")) + "' INCol='" + SecurityElement.Escape(xeColumnItem.GetAttribute("IN")) + "'>");

            string strNum = "";
            // The row item's first child lists its options, each carrying an OID and display text.
            XmlNodeList xnlRowI = xnRowItem.FirstChild.ChildNodes;
            XmlNodeList xnlSubC;
            // The column item's second child lists sub-items with SIID attributes. It is read
            // before the switch for every column type, so the column item needs at least two
            // children.
            XmlNodeList xnlColumnSI = xnColumnItem.ChildNodes[1].ChildNodes;

            XmlElement xeI;
            String strWhereSql = "";
            DataTable dtTempI;
            OleDbDataReader drTemp;
            // A column type not listed below produces an <I> element with no rows.
            switch (ColumnIT)
            {
               #region
                case 4://数字
                case 5://小数
                case 6://金额
                case 11://年龄
                case 26://百分比
                    xnlSubC = xnColumnItem.FirstChild.ChildNodes;
                    #region
                    for (iRowNodeCount = 0; iRowNodeCount < xnlRowI.Count; iRowNodeCount++)
                    {
                        xeI = (XmlElement)xnlRowI[iRowNodeCount];
                        // The commas around both sides stop partial matches; for example, RowIT 1
                        // is not found inside ",11,". Row types in this set are compared by plain
                        // equality on the option code.
                        if (",4,5,6,11,26,".IndexOf("," + RowIT.ToString() + ",") >= 0)
                        {
                            strWhereSql = "F" + sRowIID + "=" + xeI.GetAttribute("OID");
                        }
                        else
                        {
                            // Other row types store comma-separated codes, so the value is wrapped
                            // in commas and matched with LIKE. For example, "3,12" becomes
                            // ",3,12,", which matches OID 12 but not OID 2.
                            strWhereSql = "','+F" + sRowIID + "+',' LIKE '%," + xeI.GetAttribute("OID") + ",%'";
                        }

                       
                        sbIntersect.Append("<Row OID='" + xeI.GetAttribute("OID") + "' Name='" + SecurityElement.Escape(xeI.InnerText) + "'>");
                       

                        // Runs one grouped query per row option. Each column option is then
                        // matched against the groups, so an option with no answers gets an empty
                        // Num rather than 0.
                        dtTempI = SqlHelper.Query("SELECT F" + sColumnIID + ",COUNT(F" + sColumnIID + ") FROM Z" + this.FID + " WHERE  " + strWhereSql + " GROUP BY F" + sColumnIID).Tables[0];
                        for (iColumnNodeCount = 0; iColumnNodeCount < xnlSubC.Count; iColumnNodeCount++)
                        {
                            strNum = "";
                            for (iDataRow = 0; iDataRow < dtTempI.Rows.Count; iDataRow++)
                            {
                                // The match is a string comparison, so the stored value's ToString
                                // must equal the OID text exactly; a value such as "2.0" would not
                                // match "2".
                                if (dtTempI.Rows[iDataRow][0].ToString() == ((XmlElement)xnlSubC[iColumnNodeCount]).GetAttribute("OID"))
                                {
                                    strNum = dtTempI.Rows[iDataRow][1].ToString();
                                }
                            }
                            sbIntersect.Append("<Col OID='" + ((XmlElement)xnlSubC[iColumnNodeCount]).GetAttribute("OID") + "' Num='" + strNum + "'>" + SecurityElement.Escape(xnlSubC[iColumnNodeCount].InnerText) + "</Col>");
                        }
                        sbIntersect.Append("</Row>");

                    }
                    #endregion
                    break;
                #endregion
                #region
                // For choice-like column types, the column value is also a comma list, so each row
                // option and column option pair gets its own COUNT query.
                case 8://单选
                case 9://是非
                case 10://选择
                case 27://矩阵单选
                    xnlSubC = xnColumnItem.FirstChild.ChildNodes;
                    #region
                    for (iRowNodeCount = 0; iRowNodeCount < xnlRowI.Count; iRowNodeCount++)
                    {
                        sbIntersect.Append("<Row OID='" + ((XmlElement)xnlRowI[iRowNodeCount]).GetAttribute("OID") + "'    Name='" + SecurityElement.Escape(xnlRowI[iRowNodeCount].InnerText) + "'>");
                        for (iColumnNodeCount = 0; iColumnNodeCount < xnlSubC.Count; iColumnNodeCount++)
                        {
                            xeI = (XmlElement)xnlSubC[iColumnNodeCount];
                            if (",4,5,6,11,26,".IndexOf("," + RowIT.ToString() + ",") >= 0)
                            {
                                strWhereSql = "F" + sRowIID + "=" + ((XmlElement)xnlRowI[iRowNodeCount]).GetAttribute("OID");
                            }
                            else
                            {
                                strWhereSql = "','+F" + sRowIID + "+',' LIKE '%," + ((XmlElement)xnlRowI[iRowNodeCount]).GetAttribute("OID") + ",%'";
                            }
                            // This makes rows × options queries; for example, 4 row options and 3
                            // column options give 12 COUNT queries. Unlike the grouped case, an
                            // empty cell here reads "0".
                            strNum = SqlHelper.GetSingle("SELECT COUNT(1) FROM Z" + this.FID + " WHERE " + strWhereSql + "  AND ','+F" + sColumnIID + "+',' LIKE '%," + xeI.GetAttribute("OID") + ",%'").ToString();

                            sbIntersect.Append("<Col OID='" + xeI.GetAttribute("OID") + "' Num='" + strNum + "'>" + SecurityElement.Escape(xeI.InnerText) + "</Col>");

                        }
                        sbIntersect.Append("</Row>");

                    }
                    #endregion
                    break;
	                #endregion
                #region
                // For these column types, each row option gets six aggregates over the column
                // field instead of per-option counts.
                case 2://文本
                case 25://文本多行

                    for (iRowNodeCount = 0; iRowNodeCount < xnlRowI.Count; iRowNodeCount++)
                    {                       
                        xeI = (XmlElement)xnlRowI[iRowNodeCount];
                        if (",4,5,6,11,26,".IndexOf("," + RowIT.ToString() + ",") >= 0)
                        {
                            strWhereSql = "F" + sRowIID + "=" + xeI.GetAttribute("OID");
                        }
                        else
                        {
                            strWhereSql = "','+F" + sRowIID + "+',' LIKE  '%," + xeI.GetAttribute("OID") + ",%'";
                        }

                        sbIntersect.Append("<Row OID='" + xeI.GetAttribute("OID") + "'  Name='" + SecurityElement.Escape(xeI.InnerText) + "'>");
                        drTemp = SqlHelper.ExecuteReader("SELECT MAX(F" + sColumnIID + "),MIN(F" + sColumnIID + "),AVG(F" + sColumnIID + "),SUM(F" + sColumnIID + "),VAR(F" + sColumnIID + "),STDEVP(F" + sColumnIID + ") FROM Z" + this.FID + " WHERE " + strWhereSql);
                        // The reader is closed in finally, so it is released before the next row
                        // option opens another one.
                        try
                        {
                            if (drTemp.Read())
                            {
                                sbIntersect.Append("<Col Num='" + drTemp[0].ToString() + "' ID='Max'>最大值</Col>");
                                sbIntersect.Append("<Col Num='" + drTemp[1].ToString() + "' ID='Min'>最小值</Col>");
                                sbIntersect.Append("<Col Num='" + drTemp[2].ToString() + "' ID='Avg'>均值</Col>");
                                sbIntersect.Append("<Col Num='" + drTemp[3].ToString() + "' ID='Sum'>合计</Col>");
                                sbIntersect.Append("<Col Num='" + drTemp[4].ToString() + "' ID='Var'>方差</Col>");
                                sbIntersect.Append("<Col Num='" + drTemp[5].ToString() + "' ID='STDEVP'>标准差</Col>");
                            }
                        }
                        finally
                        {
                            drTemp.Close();
                        }
                        sbIntersect.Append("</Row>");

                    }
                    break;
                #endregion
                #region
                // For table-like column types, the column's value lives in one field per sub-item,
                // so each row option gets one SubRow of grouped counts per sub-item.
                case 7://表格单选
                case 19://矩阵填空
                case 22://表格填空
                    xnlSubC = xnColumnItem.FirstChild.ChildNodes;
                    for (iRowNodeCount = 0; iRowNodeCount < xnlRowI.Count; iRowNodeCount++)
                    {
                        xeI = (XmlElement)xnlRowI[iRowNodeCount];
                        if (",4,5,6,11,26,".IndexOf("," + RowIT.ToString() + ",") >= 0)
                        {
                            strWhereSql = "F" + sRowIID + "=" + xeI.GetAttribute("OID");
                        }
                        else
                        {
                            strWhereSql = "','+F" + sRowIID + "+',' LIKE  '%," + xeI.GetAttribute("OID") + ",%'";
                        }
                        sbIntersect.Append("<Row OID='" + xeI.GetAttribute("OID") + "'  Name='" + SecurityElement.Escape(xeI.InnerText) + "'>");
                        for (iSubItem = 0; iSubItem < xnlColumnSI.Count; iSubItem++)
                        {
                            // sColumnIID is reused to hold the sub-item's SIID, which names the
                            // field F{SIID}. The root <I> element was already written with the
                            // item IID, so this overwrite does not change it.
                            sColumnIID = ((XmlElement)xnlColumnSI[iSubItem]).GetAttribute("SIID");
                            sbIntersect.Append("<SubRow IID='" + sColumnIID + "' IN='" + SecurityElement.Escape(xnlColumnSI[iSubItem].InnerText) + "'>");
                            dtTempI = SqlHelper.Query("SELECT F" + sColumnIID + ",COUNT(F" + sColumnIID + ") FROM Z" + this.FID + " WHERE  " + strWhereSql + " GROUP BY F" + sColumnIID).Tables[0];
                            for (iColumnNodeCount = 0; iColumnNodeCount < xnlSubC.Count; iColumnNodeCount++)
                            {
                                strNum = "";
                                for (iDataRow = 0; iDataRow < dtTempI.Rows.Count; iDataRow++)
                                {
                                    if (dtTempI.Rows[iDataRow][0].ToString() == ((XmlElement)xnlSubC[iColumnNodeCount]).GetAttribute("OID"))
                                    {
                                        strNum = dtTempI.Rows[iDataRow][1].ToString();
                                    }
                                }
                                sbIntersect.Append("<Col OID='" + ((XmlElement)xnlSubC[iColumnNodeCount]).GetAttribute("OID") + "' Num='" + strNum + "'>" + SecurityElement.Escape(xnlSubC[iColumnNodeCount].InnerText) + "</Col>");
                            }
                            sbIntersect.Append("</SubRow>");
                        }
                        sbIntersect.Append("</Row>");

                    }
                    break;
                #endregion
                #region
                // Same per-sub-item layout as above, but each SubRow carries the six aggregates
                // for that sub-item's field.
                case 21://表格文本
                    for (iRowNodeCount = 0; iRowNodeCount < xnlRowI.Count; iRowNodeCount++)
                    {

                        xeI = (XmlElement)xnlRowI[iRowNodeCount];
                        sbIntersect.Append("<Row OID='" + xeI.GetAttribute("OID") + "'  Name='" + SecurityElement.Escape(xeI.InnerText) + "'>");
                        for (iSubItem = 0; iSubItem < xnlColumnSI.Count; iSubItem++)
                        {
                            sColumnIID = ((XmlElement)xnlColumnSI[iSubItem]).GetAttribute("SIID");
                            if (",4,5,6,11,26,".IndexOf("," + RowIT.ToString() + ",") >= 0)
                            {
                                strWhereSql = "F" + sRowIID + "=" + xeI.GetAttribute("OID");
                            }
                            else
                            {
                                strWhereSql = "','+F" + sRowIID + "+',' LIKE  '%," + xeI.GetAttribute("OID") + ",%'";
                            }

                            // The reader is opened before the SubRow tag is written and is closed
                            // in finally after the aggregates are read.
                            drTemp = SqlHelper.ExecuteReader("SELECT MAX(F" + sColumnIID + "),MIN(F" + sColumnIID + "),AVG(F" + sColumnIID + "),SUM(F" + sColumnIID + "),VAR(F" + sColumnIID + "),STDEVP(F" + sColumnIID + ") FROM Z" + this.FID + " WHERE " + strWhereSql);

                            sbIntersect.Append("<SubRow SIID='" + ((XmlElement)xnlColumnSI[iSubItem]).GetAttribute("SIID") + "' IN='" + SecurityElement.Escape(xnlColumnSI[iSubItem].InnerText) + "'>");
                            try
                            {
                                if (drTemp.Read())
                                {
                                    sbIntersect.Append("<Col Num='" + drTemp[0].ToString() + "' ID='Max'>最大值</Col>");
                                    sbIntersect.Append("<Col Num='" + drTemp[1].ToString() + "' ID='Min'>最小值</Col>");
                                    sbIntersect.Append("<Col Num='" + drTemp[2].ToString() + "' ID='Avg'>均值</Col>");
                                    sbIntersect.Append("<Col Num='" + drTemp[3].ToString() + "' ID='Sum'>合计</Col>");
                                    sbIntersect.Append("<Col Num='" + drTemp[4].ToString() + "' ID='Var'>方差</Col>");
                                    sbIntersect.Append("<Col Num='" + drTemp[5].ToString() + "' ID='STDEVP'>标准差</Col>");
                                }
                            }
                            finally
                            {
                                drTemp.Close();
                            }
                            sbIntersect.Append("</SubRow>");

                        }
                        sbIntersect.Append("</Row>");

                    }
                    break;
                #endregion
            }

            // Always returns a non-empty string, even when no case matched, which getIntersectAna
            // relies on to tell a computed result from a miss.
            sbIntersect.Append("</I>");
            return sbIntersect.ToString();
        }
        /// <summary>
        /// Requires isHasForm_ to be true, since xmlIntersect is otherwise an empty document and
        /// its LastChild is null.
        /// </summary>
        public string getIntersectAna(int iRowIID, int iColumnIID)
        {

            string strIntersect = "";

            // LastChild of the cache document is the F root element; its children are the cached
            // <I> results.
            XmlNodeList xnlTemp = this.xmlIntersect.LastChild.ChildNodes;
            XmlElement xeTemp;
            for (int iTemp = 0; iTemp < xnlTemp.Count; iTemp++)
            {
                xeTemp = (XmlElement)xnlTemp[iTemp];
                // The key is "row_col" in that order, so swapping the row and column items is a
                // different entry. If duplicates exist, the last match wins.
                if (xeTemp.GetAttribute("ID") == (iRowIID.ToString() + "_" + iColumnIID.ToString()))
                {
                    strIntersect = xnlTemp[iTemp].OuterXml;
                }
            }
            // On a miss, the pair is computed, appended to the in-memory cache and persisted
            // straight away.
            if (strIntersect == "")
            {
                strIntersect = this.doIntersectAna(iRowIID, iColumnIID);
                // This path must stay identical to the one in loadIntersectXMLFile, or cached
                // results would be written where they are never read.
                string strPath = this.getUserServerPath("a.htm", 1, this.UID) + "//intersect_" + FID.ToString() + ".cs";
                // Appending through InnerXml reparses the root's whole content, and the new
                // element ends up last.
                this.xmlIntersect.LastChild.InnerXml += strIntersect;
                // The whole cache document is rewritten on each miss. This also saves any emptying
                // that loadIntersectXMLFile did in memory after a version change.
                base.createFile(strPath, this.xmlIntersect.OuterXml);
            }

            return strIntersect;
        }
        #endregion
        #region xml 操作

        public XmlNode fromIIDgetNode(int IID)
        {
            // Takes the schema's second top-level node as the root holding the P/I item elements.
            XmlNodeList xnlI = this.xmlFormSchema.ChildNodes[1].SelectNodes("P/I");
            for (int iIID = 0; iIID < xnlI.Count; iIID++)
            {
                if (((XmlElement)xnlI[iIID]).GetAttribute("IID") == IID.ToString())
                {
                    return xnlI[iIID];
                }
            }
            return null;
        }


        #endregion
       
        #region 表间文件相关操作
        /// <summary>
        /// 数据行透视缓存
        /// </summary>
        /// <returns></returns>
        public XmlDocument loadIntersectXMLFile()
        {
            // The cache lives beside other user files as intersect_{FID}.cs and holds one F root
            // element with DataNum and DataVersion attributes.
            XmlDocument xmlData = new XmlDocument();
            string strData = "";
            string strPath = this.getUserServerPath("a.htm", 1, this.UID) + "//intersect_" + FID.ToString() + ".cs";
            FileInfo fiXML = new FileInfo(strPath);
            XmlElement xeTemp;
            // When the file is missing, an empty root stamped with the current counters is written
            // at once and parsed from the same text.
            if (!fiXML.Exists)
            {
                strData = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><F DataNum='" + this.DataNum + "' DataVersion='" + this.DataVersion + "'></F>";
                base.createFile(strPath, strData);
                xmlData.LoadXml(strData);
            }
            else
            {
                xmlData.Load(strPath);
                // LastChild is taken as the root element after the XML declaration.
                xeTemp = (XmlElement)xmlData.LastChild;
                // When the version differs, only the in-memory copy is cleared and restamped. The
                // file keeps its old entries until getIntersectAna next writes it, so each load
                // repeats the clear until then.
                if (xeTemp.GetAttribute("DataVersion") != this.DataVersion.ToString())
                {
                    xmlData.LastChild.InnerXml = "";
                    xeTemp.SetAttribute("DataNum", this.DataNum.ToString());
                    xeTemp.SetAttribute("DataVersion", this.DataVersion.ToString());

                }
            }
            return xmlData;
        }
        #endregion
       
	}
}
