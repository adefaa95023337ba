using System;
using System.Data;
using System.Text;
using System.Xml;

namespace ZENTERENUnits
{
    /// <summary>
    /// The department tree of table Dep(DID, DepName, ParentID, OrderID); ParentID 0 hangs a department under the root.
    /// </summary>
    public class depManage
    {
        /// <summary>
        /// DID 0 is never a real department: rows with ParentID 0 hang under the root element that
        /// getDepXML builds with this ID.
        /// </summary>
        public static int depRootID = 0;
        public static string depRootName = "组织架构";

        private static DataTable readDep()
        {
            // Siblings come out in OrderID order only because addChildren walks the rows in the
            // order this query returns them.
            return SqlHelper.Query("SELECT DID,DepName,ParentID,OrderID FROM Dep ORDER BY OrderID,DID").Tables[0];
        }

        /// <summary>
        /// &lt;Dep DID='0' DepName='root'&gt; holding one Dep element (DID, DepName, ParentID, OrderID) per department,
        /// each inside its parent, in OrderID order.
        /// </summary>
        public string getDepXML()
        {
            DataTable dt = readDep();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Dep");
            root.SetAttribute("DID", depRootID.ToString());
            root.SetAttribute("DepName", depRootName);
            doc.AppendChild(root);
            addChildren(doc, root, dt, depRootID.ToString());
            return doc.OuterXml;
        }

        /// <summary>
        /// Every call scans all rows, so n departments cost about n² row checks. Rows whose
        /// ParentID matches no DID and is not 0 never appear. ParentID must not lead back to the
        /// department itself, or the recursion never ends.
        /// </summary>
        private void addChildren(XmlDocument doc, XmlElement parent, DataTable dt, string sParentID)
        {
            foreach (DataRow row in dt.Rows)
            {
                // Compared as text, so a ParentID of 0 matches the root's "0".
                if (row["ParentID"].ToString() != sParentID)
                    continue;
                XmlElement dep = doc.CreateElement("Dep");
                dep.SetAttribute("DID", row["DID"].ToString());
                dep.SetAttribute("DepName", row["DepName"].ToString());
                dep.SetAttribute("ParentID", sParentID);
                dep.SetAttribute("OrderID", row["OrderID"].ToString());
                parent.AppendChild(dep);
                addChildren(doc, dep, dt, row["DID"].ToString());
            }
        }

        /// <summary>
        /// Script of the departments: var depRootID=0;var depRootName='..';var aDep=[[DID,'DepName',ParentID,OrderID],..];
        /// When dt is null the Dep table is read.
        /// </summary>
        public string writeDepJs(DataTable dt)
        {
            if (dt == null)
                dt = readDep();
            StringBuilder sb = new StringBuilder();
            sb.Append("var depRootID=" + depRootID.ToString() + ";var depRootName=" + jsString(depRootName) + ";var aDep=[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                sb.Append((i > 0 ? "," : "") + "[" + row["DID"] + "," + jsString(row["DepName"].ToString()) + ","
                    + row["ParentID"] + "," + row["OrderID"] + "]");
            }
            sb.Append("];");
            return sb.ToString();
        }

        private static string jsString(string s)
        {
            // The backslash is doubled first, so the backslashes added by the later replacements
            // stay single. "</" becomes "<\/", so a name can't close the script element. O'Neil
            // gives 'O\'Neil'.
            return "'" + s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("</", "<\\/") + "'";
        }
    }
}
