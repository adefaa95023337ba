using System;
using System.Data;
using System.Xml;

namespace ZENTERENUnits
{
    /// <summary>
    /// Pages a query whose text holds the markers &lt;$GetNum$&gt; and &lt;$TopNum$&gt;; the count query gives the total.
    /// </summary>
    public class DataPage
    {
        private int iPageSize;
        private string sCountSql;

        /// <summary>
        /// A size of 0 or less becomes 10, which also keeps the PageCount division below from
        /// dividing by zero.
        /// </summary>
        public DataPage(int pageSize, string countSql)
        {
            // Same defaults as the list pages: a size of 0 or less pages by 10.
            iPageSize = pageSize <= 0 ? 10 : pageSize;
            sCountSql = countSql;
        }

        /// <summary>
        /// Returns &lt;DataInfo Total PageSize PageNo PageCount&gt; with one D element per row of the page, one child
        /// element per column. GetNum is pageNo*pageSize clipped to the total (the inner TOP takes the newest rows),
        /// TopNum the rows of the asked page (the outer TOP); a page past the end has no rows.
        /// </summary>
        public string getDataXML(string sql, int pageNo)
        {
            // Page numbers below 1 are read as page 1.
            pageNo = pageNo <= 0 ? 1 : pageNo;
            int total = Convert.ToInt32(SqlHelper.GetSingle(sCountSql));
            // With 10 per page and 25 rows, page 3 gives GetNum 25 and TopNum 5. Page 4 gives
            // TopNum -5, so no query runs.
            int getNum = Math.Min(pageNo * iPageSize, total);
            int topNum = getNum - (pageNo - 1) * iPageSize;

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("DataInfo");
            doc.AppendChild(root);
            root.SetAttribute("Total", total.ToString());
            root.SetAttribute("PageSize", iPageSize.ToString());
            root.SetAttribute("PageNo", pageNo.ToString());
            // Rounds up, so 25 rows at 10 per page make 3 pages. 0 rows give 0 pages while PageNo
            // still says 1.
            root.SetAttribute("PageCount", ((total + iPageSize - 1) / iPageSize).ToString());
            if (topNum > 0)
            {
                DataTable dt = SqlHelper.Query(sql.Replace("<$GetNum$>", getNum.ToString()).Replace("<$TopNum$>", topNum.ToString())).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    XmlElement d = doc.CreateElement("D");
                    foreach (DataColumn col in dt.Columns)
                    {
                        // Encoding lets column names with spaces or other characters not allowed
                        // in XML names serve as element names.
                        XmlElement field = doc.CreateElement(XmlConvert.EncodeLocalName(col.ColumnName));
                        // DBNull becomes an empty string.
                        field.InnerText = Convert.ToString(row[col]);
                        d.AppendChild(field);
                    }
                    root.AppendChild(d);
                }
            }
            return doc.OuterXml;
        }
    }
}
