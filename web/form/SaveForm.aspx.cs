/*
 * Handles a posted form save: it reads FID and XMLData from the request and finds the logged-in
 * user. When FID is 0, it checks the user's form-count limit and then either answers "-1|message"
 * or inserts a new Form row. saveForm stamps the FID into the XML, reads the name, switch values
 * and edit status from it, and updates that user's row. It then writes back "FID|FID=n".
 */
using ZENTERENUnits;
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.OleDb;

public partial class Form_SaveForm : System.Web.UI.Page, IRequiresSessionState {

	protected void Page_Load(object sender, EventArgs e) {
		if (!tools.checkSubmitSource()) {
			tools.writeMessage("Error");
		}
		int FID = Convert.ToInt32(Request.Form["FID"]);
		string XMLData = Request.Form["XMLData"];
		ZENTERENUser u = new ZENTERENUser();
		int UID = u.checkUserLogin(true);
		if (FID == 0) {
			//新建问卷
			int FormCount = Convert.ToInt32(SqlHelper.GetSingle("SELECT COUNT(1) FROM Form WHERE UID=" + UID));
			// The user's current form count is compared against the "CreateForm" "Num" limit held
			// in session; element 0 is "true" when creation is allowed and element 1 carries the
			// message.
			string[] CheckForm = u.checkLimit(ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "CreateForm", "Num", FormCount.ToString(), Session["GID5"].ToString() == "1", false);
			if (CheckForm[0] != "true") {
				tools.writeMessage("-1|" + CheckForm[1]);
			} else {
				FID = newSurvey(UID);
			}
		}
		tools.writeMessage(FID + "|" + saveForm(UID, FID, XMLData));
	}
	/// <summary>
	/// 新建问卷
	/// </summary>
	/// <param name="UID"></param>
	/// <returns></returns>
	protected int newSurvey(int UID) {
		int FID = 0;
		SqlHelper.ExecuteSql("INSERT INTO Form(UID,CreateDate) VALUES(" + UID + ",'" + DateTime.Now.ToString() + "')");
		// The new FID is taken as the user's highest FID, which assumes FIDs grow with insertion
		// order.
		FID = Convert.ToInt32(SqlHelper.GetSingle("SELECT TOP 1 FID FROM Form WHERE UID=" + UID + " ORDER BY FID DESC"));
		return FID;
	}
	/// <summary>
	/// 保存问卷
	/// </summary>
	/// <param name="UID"></param>
	/// <param name="FID"></param>
	/// <param name="sFormXML"></param>
	/// <returns></returns>
	protected string saveForm(int UID, int FID, string sFormXML) {
		string ReturnData = "";
		ReturnData = "FID=" + FID;
		// This yields an empty string when no row matches this UID and FID.
		string OldEditStatus = Convert.ToString(SqlHelper.GetSingle("SELECT TOP 1 EditStatus FROM Form WHERE UID=" + UID + " AND FID=" + FID));
		ZENTERENFormXML fx = new ZENTERENFormXML(sFormXML);
		sFormXML = fx.updateFormXMLField(sFormXML, "FID", FID.ToString());

		string[] FormAttribute = fx.getFormAttribute("FN,SwitchValue,EditStatus");
		// The switch values are a pipe-separated list read by position: 2 is active status, 7 is
		// points, 16 is the end date, 18 is the start date and 31 is the form class, so fewer than
		// 32 entries throws.
		string[] FormSwitch = FormAttribute[1].Split('|');

		// A stored EditStatus of 2 is kept, and the incoming XML is merged with the stored
		// FormXML.
		if (OldEditStatus == "2") {
			FormAttribute[2] = "2";
			string OldXMLData = Convert.ToString(SqlHelper.GetSingle("SELECT TOP 1 FormXML FROM Form WHERE UID=" + UID + " AND FID=" + FID));
			sFormXML = fx.updateFormXML(sFormXML, OldXMLData);
		}
		OleDbParameter[] parameters= {
			new OleDbParameter("@FormName",OleDbType.VarChar,100,"FormName"),
			new OleDbParameter("@EditStatus",OleDbType.TinyInt,1,"EditStatus"),
			new OleDbParameter("@ActiveStatus",OleDbType.TinyInt,1,"ActiveStatus"),
			new OleDbParameter("@StartDate",OleDbType.Date,4,"StartDate"),
			new OleDbParameter("@EndDate",OleDbType.Date,4,"EndDate"),
			new OleDbParameter("@SwitchStatus",OleDbType.VarChar,200,"SwitchStatus"),
			new OleDbParameter("@Point",OleDbType.Integer,4,"Point"),
			new OleDbParameter("@FormClass",OleDbType.Integer,4,"FormClass"),
			new OleDbParameter("@FormXML",OleDbType.VarWChar,0,"FormXML")
		};
		parameters[0].Value = FormAttribute[0];
		parameters[1].Value = FormAttribute[2];
		parameters[2].Value = FormSwitch[2];
		// Empty date text is stored as a database null.
		if (FormSwitch[18] == "")
			parameters[3].Value = DBNull.Value;
		else
			parameters[3].Value = FormSwitch[18];
		if (FormSwitch[16] == "")
			parameters[4].Value = DBNull.Value;
		else
			parameters[4].Value = FormSwitch[16];
		parameters[5].Value = FormAttribute[1];
		int Point=0;
		// Non-numeric point text leaves Point at 0.
		try { Point = Convert.ToInt32(FormSwitch[7]); } catch { }
		parameters[6].Value = Point;
		parameters[7].Value= FormSwitch[31];
		parameters[8].Value = sFormXML;
		// OleDb binds parameters by position, so the array order must match the placeholder order
		// in this SQL.
		SqlHelper.ExecuteSql("UPDATE Form SET FormName=@FormName,EditStatus=@EditStatus,ActiveStatus=@ActiveStatus,StartDate=@StartDate,EndDate=@EndDate,SwitchStatus=@SwitchStatus,Point=@Point,FormClass=@FormClass,FormXML=@FormXML,DataVersion=DataVersion+1 WHERE UID=" + UID + " AND FID=" + FID, parameters);
		return ReturnData;
	}
}
