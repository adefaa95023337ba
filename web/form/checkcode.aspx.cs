/// <summary>
/// Loads by calling the check-code image helper, with session state enabled, then ends the
/// response.
/// </summary>
public class Form_checkcode : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    protected void Page_Load(object sender, System.EventArgs e) {
        ZENTERENUnits.tools.CreateCheckCodeImage("");
        // Stops further page processing and rendering once the helper returns.
        Response.End();
    }
}
