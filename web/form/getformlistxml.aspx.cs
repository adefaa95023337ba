/*
 * Serves a paged XML list of forms that have EditStatus 2, ActiveStatus 1 and LogicDel 0.
 * Page_Load reads the page number and page size from the query string, then hands a count query
 * and a list query containing placeholders to DataPage, and writes the resulting XML through
 * tools. getFormListXML builds a similar document for one user's SurveyTable rows on a
 * caller-supplied command, running a count query and then a list query on it.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZENTERENUnits;
using System.Data.OleDb;
using System.Text;

    public partial class Form_getformlistxml : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            int intPageNo = 1;
            int intPageSize = 10;

            try
            {
                // A missing "p" gives Convert.ToInt32(null) = 0, which becomes page 1; text such
                // as "abc" throws, and the empty catch keeps the default of 1.
                intPageNo = Convert.ToInt32(Request["p"]);
                intPageNo = intPageNo <= 0 ? 1 : intPageNo;
            }
            catch { };
            try
            {
                intPageSize = Convert.ToInt32(Request["ps"]);
                // Same rule as the page number: a missing, zero or negative "ps" gives 10.
                intPageSize = intPageSize <= 0 ? 10 : intPageSize;
            }
            catch { };


            DataPage page = new DataPage(intPageSize, "SELECT COUNT(0) FROM Form WHERE  EditStatus=2 AND ActiveStatus=1 AND LogicDel=0");
            // The inner query orders by FID DESC and the outer one re-sorts by FID; the <$TopNum$>
            // and <$GetNum$> markers are passed unchanged to DataPage.
            string xmlTxt = page.getDataXML("SELECT TOP <$TopNum$> * FROM (SELECT TOP <$GetNum$> FID,UID,FormName,StartDate,CreateDate,Point FROM Form  WHERE EditStatus=2 AND ActiveStatus=1 AND LogicDel=0  ORDER BY FID DESC) T ORDER BY FID", intPageNo);
            tools.writeXMLStr(xmlTxt);
        }


        protected string getFormListXML(OleDbCommand objComm, int UID, int PID, int intPageSize) {

            intPageSize = intPageSize <= 0 ? 10 : intPageSize;
            PID = PID <= 0 ? 1 : PID;

            StringBuilder sb = new StringBuilder();
            int intTotalCount = 0;
            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Root>");
            objComm.CommandText = "SELECT COUNT(1) FROM SurveyTable WHERE UID=" + UID.ToString();

            OleDbDataReader objReader = objComm.ExecuteReader();
            if (objReader.Read()) {
                intTotalCount = Convert.ToInt32(objReader[0]);
            }
            // The reader is closed before the command is reused for the second ExecuteReader.
            objReader.Close();
            sb.Append("<List Total='" + intTotalCount.ToString() + "' PageSize='" + intPageSize.ToString() + "' PageNo='" + PID.ToString() + "'></List>");
            objComm.CommandText = "SELECT TOP 10 SID,SurveyName,State,Active,CreateDate FROM SurveyTable WHERE UID=" + UID.ToString();
            objReader = objComm.ExecuteReader();


            while (objReader.Read()) {
                sb.Append("<F" +
                    "  SID='" + objReader[0] + "'" +
                    " SN='" + System.Security.SecurityElement.Escape(objReader[1].ToString()) + "'" +
                    "  Status='" + objReader[2] + "'" +
                    "  Active='" + objReader[3] + "'" +
                    "  CreateDate='" + objReader[4] + "'></F>");
            }

            objReader.Close();
            sb.Append("</Root>");

            return sb.ToString();

        }



}
