/*
 * Handles a posted form-deletion request. It reads the form id from the FID field and a mode from
 * the XMLData field, then asks a ZENTERENFormOption object to delete that form in one of two ways
 * for the user id returned by the login check. On a non-null result the page writes back the
 * HTML-encoded id, otherwise the text "not data", and then ends the response. A request with an
 * empty id or any other mode gets an empty body.
 */
#pragma warning disable 1591

namespace ASP {
    
    
    /// <summary>
    /// Form_delForm class.
    /// </summary>
    public class Form_delForm : global::System.Web.UI.Page, global::System.Web.SessionState.IRequiresSessionState {
        
        /// <summary>
        /// Profile property.
        /// </summary>
        /// <remarks>
        /// Auto-generated property.
        /// </remarks>
        protected global::System.Web.Profile.DefaultProfile Profile {
            get {
                return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// ApplicationInstance property.
        /// </summary>
        /// <remarks>
        /// Auto-generated property.
        /// </remarks>
        protected global::System.Web.HttpApplication ApplicationInstance {
            get {
                return this.Context.ApplicationInstance;
            }
        }
        
        protected void Page_Load(object sender, global::System.EventArgs e) {
            global::ZENTERENUnits.ZENTERENUser user = new global::ZENTERENUnits.ZENTERENUser();
            // The login check runs before any field is read, and its returned id is passed to both
            // delete calls.
            int userId = user.checkUserLogin(true);
            string formId = Request.Form["FID"];
            string mode = Request.Form["XMLData"];
            if (!string.IsNullOrEmpty(formId)) {
                // "NormalDel" passes the id to delNormalForm as a string, while "AdvDel" converts
                // it to an int first. The two modes exclude each other, so at most one branch
                // runs.
                if (mode == "NormalDel") {
                    global::ZENTERENUnits.ZENTERENFormOption normalOption = new global::ZENTERENUnits.ZENTERENFormOption();
                    object normalResult = normalOption.delNormalForm(formId, userId);
                    if (normalResult != null) {
                        // The id is echoed HTML-encoded, so "12" comes back as "12".
                        Response.Write(Server.HtmlEncode(formId));
                        Response.End();
                    } else {
                        Response.Write("not data");
                        Response.End();
                    }
                }
                if (mode == "AdvDel") {
                    global::ZENTERENUnits.ZENTERENFormOption advOption = new global::ZENTERENUnits.ZENTERENFormOption();
                    // Convert.ToInt32 throws FormatException for a non-numeric id such as "abc",
                    // so no delete call is made in that case.
                    object advResult = advOption.delForm(global::System.Convert.ToInt32(formId), userId);
                    if (advResult != null) {
                        Response.Write(Server.HtmlEncode(formId));
                        Response.End();
                        return;
                    }
                    Response.Write("not data");
                    Response.End();
                }
            }
        }
        
        public Form_delForm() {
        }
    }
}
