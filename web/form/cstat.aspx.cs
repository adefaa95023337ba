/*
 * Serves form statistics as XML for the form whose id comes in the "fid" request value. Page_Load
 * loads the form's row through getFormInfo, then checks its edit status, deletion flag and the
 * switch flags packed into SwitchStatus. It also checks that the "t" source value is allowed. Each
 * failed check writes an <R> message through writeXMLStr. Last, it builds FormStatistics for the
 * form and writes either its XML or a status message.
 */
using System;
using System.Data;


public partial class Form_getstat_CStat : System.Web.UI.Page
{
    protected void Page_Load(object sender, System.EventArgs e)
    {
        int FID = 0;
        // If "fid" is not an integer, FID stays 0 and "Error" is written.
        try
        {
            FID = Convert.ToInt32(base.Request["fid"]);
        }
        catch
        {
            ZENTERENUnits.tools.writeXMLStr("Error");
        }
        string source = base.Request["t"];
        if (string.IsNullOrEmpty(source))
        {
            source = "";
            ZENTERENUnits.tools.writeXMLStr("Not Source");
        }
        string[] formbaseinfo = this.getFormInfo(FID);
        if (formbaseinfo == null)
        {
            ZENTERENUnits.tools.writeXMLStr("<R>Not Form</R>");
        }
        int UID = Convert.ToInt32(formbaseinfo[0]);
        // Index 2 is EditStatus; only the value "2" passes without a "Not Create" message.
        if (formbaseinfo[2] != "2")
        {
            ZENTERENUnits.tools.writeXMLStr("<R>Not Create</R>");
        }
        if (formbaseinfo[5] != "0")
        {
            ZENTERENUnits.tools.writeXMLStr("<R>LogicDel</R>");
        }
        string formstatus = formbaseinfo[3];
        // SwitchStatus is split on '|' and field 21 holds single-character flags: index 0 gates
        // open data, 2 gates reports and 3 gates item statistics. This needs at least 22 fields
        // and, for "itemstat", at least four flag characters.
        string[] formstatus_array = formstatus.Split('|');
        char[] switchFlags = formstatus_array[21].ToCharArray();
        switch (switchFlags[0].ToString())
        {
            case "0":
                ZENTERENUnits.tools.writeXMLStr("<R>Not OpenData</R>");
                break;
        }
        // Only "report" and "itemstat" are accepted. Anything else, including the empty string set
        // above, writes "Not Source".
        switch (source)
        {
            case "report":
                switch (switchFlags[2].ToString())
                {
                    case "0":
                        ZENTERENUnits.tools.writeXMLStr("<R>Not OpenReport</R>");
                        break;
                }
                break;
            case "itemstat":
                switch (switchFlags[3].ToString())
                {
                    case "0":
                        ZENTERENUnits.tools.writeXMLStr("<R>Not OpenItemStat</R>");
                        break;
                }
                break;
            default:
                ZENTERENUnits.tools.writeXMLStr("<R>Not Source</R>");
                break;
        }
        try
        {
            if (Convert.ToInt32(base.Request["q"]) == 1)
            {
                System.Web.HttpUtility.UrlDecode(ZENTERENUnits.tools.readCookies("query"));
                try
                {
                    Convert.ToInt32(base.Request["f"]);
                }
                catch
                {
                }
            }
        }
        catch
        {
        }
        // The form owner's UID is the area type, with 0 mapped to -1; for example, UID 15 gives 15
        // and UID 0 gives -1.
        int areatype = UID;
        if (UID == 0)
        {
            areatype = -1;
        }
        ZENTERENUnits.FormStatistics mystat = new ZENTERENUnits.FormStatistics(FID, areatype, 0, true);
        string xmlstr = "";
        // A successful run that has a form yields getStat's XML, a successful run without one
        // yields "Not Data", and a failed run yields "Not Stat".
        if (mystat.isStatSuccess_)
        {
            if (mystat.isHasForm_)
            {
                xmlstr = mystat.getStat().OuterXml;
            }
            else
            {
                xmlstr = "<R>Not Data</R>";
            }
        }
        else
        {
            xmlstr = "<R>Not Stat</R>";
        }
        ZENTERENUnits.tools.writeXMLStr(xmlstr);
    }
    
    /// <summary>
    /// Returns seven values in the SELECT column order, which Page_Load reads by index. When no row
    /// matches, it returns null.
    /// </summary>
    protected string[] getFormInfo(int FID)
    {
        string[] formbaseinfo = new string[7];
        DataTable dt = ZENTERENUnits.SqlHelper.Query("SELECT TOP 1 UID,FormName,EditStatus,SwitchStatus,ActiveStatus,LogicDel,DataNum " + 
                "FROM Form WHERE FID=" + FID).Tables[0];
        if (dt.Rows.Count == 1)
        {
            formbaseinfo[0] = dt.Rows[0]["UID"].ToString();
            formbaseinfo[1] = dt.Rows[0]["FormName"].ToString();
            formbaseinfo[2] = dt.Rows[0]["EditStatus"].ToString();
            formbaseinfo[3] = dt.Rows[0]["SwitchStatus"].ToString();
            formbaseinfo[4] = dt.Rows[0]["ActiveStatus"].ToString();
            formbaseinfo[5] = dt.Rows[0]["LogicDel"].ToString();
            formbaseinfo[6] = dt.Rows[0]["DataNum"].ToString();
        }
        // TOP 1 returns at most one row, so this is null only when no form has that FID.
        return dt.Rows.Count == 1 ? formbaseinfo : null;
    }
}
