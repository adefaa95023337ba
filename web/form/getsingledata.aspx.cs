/*
 * Serves one stored answer of a form as XML for the logged-in user. First it checks the login and
 * a permission, and if the check fails it writes a refusal and stops. Next it reads optional query
 * flags with fallback values and loads the answer data for the form and user. If both the data and
 * the form exist, it returns a single record and can merge in a FormList of the user's forms that
 * have EditStatus 2. Otherwise it writes a short R element naming what is missing.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;


    public class Form_getSingleData : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected System.Web.Profile.DefaultProfile Profile {
            get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
        }

        protected System.Web.HttpApplication ApplicationInstance {
            get { return this.Context.ApplicationInstance; }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing FID converts to 0, but a non-numeric FID throws, because no try guards
            // this conversion.
            int nFID = System.Convert.ToInt32(Request["FID"]);
            ZENTERENUnits.ZENTERENUser OQSSU = new ZENTERENUnits.ZENTERENUser();
            int nUserID = OQSSU.checkUserLogin(true);
            string[] aLimitResult = new string[2];
            // Access is granted only when the first element of the returned array is the string
            // "true". The GID5 session value is passed as a boolean that is true when it equals
            // "1".
            aLimitResult = OQSSU.checkLimit(ZENTERENUnits.ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "CardView", "Premit", "", Session["GID5"].ToString() == "1",false);
            if (aLimitResult[0] != "true")
            {
                ZENTERENUnits.tools.writeXMLStr("<R>Not Limit</R>");
                return;
            }
            bool bLeft = true;
            try
            {
                string sLeft = Request["l"];
                // Any value other than "1", including a missing one, sets false, so the initial
                // true never survives.
                if (sLeft == "1")
                    bLeft = true;
                else
                    bLeft = false;
            }
            catch
            { }

            bool bRight = false;
            try
            {
                string sRight = Request["r"];
                if (sRight == "1")
                    bRight = true;
                else
                    bRight = false;
            }
            catch
            { }
            int nCurrentPos = 0;
            try
            {
                // The position stays 0 when ID is missing, because the conversion of null gives 0,
                // or when ID is non-numeric, because the exception is caught.
                nCurrentPos = System.Convert.ToInt32(Request["ID"]);
            }
            catch
            { }

            int nRowIndex = 1;
            try
            {
                nRowIndex = System.Convert.ToInt32(Request["i"]);
                // For example, i=0, i=-3, a missing i and a non-numeric i all end up as row 1.
                if (nRowIndex <= 0) nRowIndex = 1;
            }
            catch
            {
                nRowIndex = 1;
            }

            ZENTERENUnits.AnswerData AData = new ZENTERENUnits.AnswerData(nFID, nUserID);

            string sRetXml = "";
            if (AData.isHasData_)
            {
                if (AData.isHasForm_)
                {
                    // i picks the answer by position and ID by its id; r adds the record count,
                    // l the list of the user's published surveys.
                    sRetXml = AData.getSingleData("", nRowIndex, nCurrentPos, "", bRight);
                    if (bLeft)
                    {
                        ZENTERENUnits.DataPage dp = new ZENTERENUnits.DataPage(10, "SELECT COUNT(0) FROM Form WHERE UID=" + nUserID.ToString() + " AND EditStatus=2");
                        // The inner query takes the newest FIDs in descending order, and the outer
                        // query puts them back in ascending order; DataPage fills in the
                        // placeholder tokens.
                        string sFormList = dp.getDataXML("SELECT TOP <$TopNum$> * FROM (SELECT TOP <$GetNum$> FID,FormName,EditStatus,CreateDate,ActiveStatus FROM Form WHERE UID=" + nUserID.ToString() + " AND EditStatus=2 ORDER BY FID DESC) T ORDER BY FID", 1);
                        System.Xml.XmlDocument xmld = new System.Xml.XmlDocument();
                        System.Xml.XmlDocument xmldList = new System.Xml.XmlDocument();
                        xmld.LoadXml(sRetXml);
                        xmldList.LoadXml(sFormList);
                        System.Xml.XmlElement xeFormList = xmld.CreateElement("FormList");
                        // The list XML must have a DataInfo root; its children are copied into
                        // FormList under the answer's root element.
                        xeFormList.InnerXml = xmldList.SelectSingleNode("DataInfo").InnerXml;
                        xmld.DocumentElement.AppendChild(xeFormList);
                        sRetXml = xmld.OuterXml;
                    }
                }
                else
                    sRetXml = "<R>Not Form</R>";
            }
            else
                sRetXml = "<R>Not Data</R>";
            Response.ContentType = "text/xml";
            Response.Write(sRetXml);
            // Response.End stops any further page processing after the XML is written.
            Response.End();
        }

    }
