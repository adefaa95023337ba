/*
 * Lets an administrator overwrite eleven appSettings entries from posted form fields: the page
 * checks login and admin rights, copies each form value into its matching setting, saves the
 * configuration and writes a completion message.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using ZENTERENUnits;

public partial class Form_saveConfig : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        // Both checks run before any form value is read or any setting changed.
        ZENTERENUser ouser = new ZENTERENUser();
        ouser.checkUserLogin(false);
        tools.checkAdmin();

        String eP = Request.Form["EmailPost"];
        String sms = Request.Form["SMS"];
        String logo = Request.Form["Logo"];
        String sysSw = Request.Form["SysSwitch"];
        String uAD = Request.Form["UseAd"];
        String domain = Request.Form["Domain"];
        String title = Request.Form["WebPageTitle"];
        String key = Request.Form["Key"];
        String reg = Request.Form["UserReg"];
        String GUreg = Request.Form["GUReg"];
        String uLevel=Request.Form["UserLevel"];

        // Opening at the application root path targets the site-wide configuration rather than a
        // subfolder's.
        Configuration config = WebConfigurationManager.OpenWebConfiguration(System.Web.HttpContext.Current.Request.ApplicationPath);
        AppSettingsSection appSetting = (AppSettingsSection)config.GetSection("appSettings");   

        // Each key must already exist, because the indexer returns null for an absent key and the
        // assignment would then throw; a missing form field stores null.
        appSetting.Settings["EmailPost"].Value = eP;
        appSetting.Settings["SMS"].Value = sms;
        appSetting.Settings["Logo"].Value = logo;
        appSetting.Settings["SysSwitch"].Value = sysSw;
        appSetting.Settings["UseAD"].Value = uAD;
        appSetting.Settings["Domain"].Value = domain;
        appSetting.Settings["WebPageTitle"].Value = title;
        appSetting.Settings["Key"].Value = key;
        appSetting.Settings["UserReg"].Value = reg;
        appSetting.Settings["GUReg"].Value = GUreg;
        appSetting.Settings["UserLevel"].Value = uLevel;

        // All eleven changes are written in this single save.
        config.Save();

        tools.writeMessage("保存完成");
        
    }
}
