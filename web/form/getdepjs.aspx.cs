/*
 * Handles a page request by checking the user's login, then running a permission check built from
 * session values. If the check passes, it writes the text returned by depManage.writeDepJs(null).
 * Otherwise it writes "Empty".
 */
#pragma warning disable 1591

namespace ASP {
    using System;
    
    
    public class Form_getDepJs : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
        
        /// <summary>
        /// Profile 属性。
        /// </summary>
        /// <remarks>
        /// 自动生成的属性。
        /// </remarks>
        protected global::System.Web.Profile.DefaultProfile Profile {
            get {
                return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// ApplicationInstance 属性。
        /// </summary>
        /// <remarks>
        /// 自动生成的属性。
        /// </remarks>
        protected global::System.Web.HttpApplication ApplicationInstance {
            get {
                return ((global::System.Web.HttpApplication)(this.Context.ApplicationInstance));
            }
        }
        
        protected void Page_Load(object sender, EventArgs e) {
            ZENTERENUnits.ZENTERENUser user = new ZENTERENUnits.ZENTERENUser();
            user.checkUserLogin(true);
            // The session value GID5 equal to "1" becomes a boolean argument. Only the first
            // element of the returned array is read below.
            string[] limitResult = user.checkLimit(ZENTERENUnits.ZENTERENApp.sLimit, Session["LimitContent5"].ToString(), "AssignAnswer", "Premit", "", Session["GID5"].ToString() == "1", false);
            // This is an exact string comparison, so "True" does not pass.
            if (limitResult[0] == "true") {
                ZENTERENUnits.depManage depManager = new ZENTERENUnits.depManage();
                ZENTERENUnits.tools.writeMessage(depManager.writeDepJs(null));
                // Returning here stops the "Empty" message from also being written after the
                // output.
                return;
            }
            ZENTERENUnits.tools.writeMessage("Empty");
        }
    }
}

#pragma warning restore 1591
