/// <summary>
/// Returns a form's XML. The user ID from a login check and the FID request value pick the form. An
/// error goes out as XML for a non-positive FID or an empty result.
/// </summary>
public class Form_getFormSchema : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected System.Web.HttpApplication ApplicationInstance {
        get {
            return this.Context.ApplicationInstance;
        }
    }
    
    protected void Page_Load(object sender, System.EventArgs e) {

        ZENTERENUnits.ZENTERENUser MyUser = new ZENTERENUnits.ZENTERENUser();
        int UserID = MyUser.checkUserLogin(true);

        int FID = 0;
        try
        {
            // A missing FID converts to 0, and a non-numeric or overflowing one throws and is
            // caught below, so any of these leaves FID at 0 for the check that follows.
            FID = System.Convert.ToInt32(Request["FID"]);

        }
        catch
        {

        }

        if (FID <= 0)
        {
            ZENTERENUnits.tools.sendErrorXML("非法的问卷ID");
        }

        ZENTERENUnits.ZENTERENFormXML MyForm = new ZENTERENUnits.ZENTERENFormXML();
        string xml = MyForm.getFormXMLFromFile(UserID, FID, true);
        if (xml == "")
        {
            ZENTERENUnits.tools.sendErrorXML("未找到问卷");
            return;
        }

        ZENTERENUnits.tools.writeMessage(xml);
    }
}
