/*
 * Fills a setup page's system-information panel on load by parsing an XML string from
 * MyZENTERENSoft, reading R/I nodes at fixed positions and joining labelled lines with HTML
 * breaks. It also pre-fills the database path box from the install path, and any failure while
 * building the panel shows a fixed error text instead.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZENTERENUnits;
public class setup_default : System.Web.UI.Page,System.Web.SessionState.IRequiresSessionState
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl SysInfo;
        protected System.Web.UI.HtmlControls.HtmlInputText DBFilePath;

        protected System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
        }

        protected System.Web.HttpApplication ApplicationInstance
        {
            get { return this.Context.ApplicationInstance; }
        }

       
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before the panel is filled, whenever the web.config key "Configed" equals "1".
            if (tools.getWebConfigKeyContent("Configed") == "1")
            {
                tools.writeMessage("Configed");
            }

            // A missing node or a field without enough '|' parts throws here and is caught below.
            try
            {
                SysInfo.InnerHtml = getInfo();
            }
            catch
            {
                SysInfo.InnerHtml = "获取系统信息错误";
            }
        }
     

        protected String getInfo()
        {
            //获取系统信息相关，OS、CPU等
            MyZENTERENSoft msoft = new MyZENTERENSoft();
            String softinfo = msoft.getMySoftInfo();
            
            System.Xml.XmlDocument xml =new System.Xml.XmlDocument();
            xml.LoadXml(softinfo);
            System.Xml.XmlNodeList nodelist = xml.SelectNodes("R/I");
           // Slots 0 and 1 stay null; String.Join turns them into empty strings, so the output
           // starts with two "<br />" tags.
           String[] arrreturn = new String[8];
            arrreturn[2] = "软件版本:"+ nodelist[2].InnerText.Split('|')[1];
            // Node 8 needs at least three '|' parts: type, frequency and core count.
            String[] strCpu = nodelist[8].InnerText.Split('|');//Cpu及频率信息
             arrreturn[3] = "CPU:" + "类型:" + strCpu[0] + ";频率:" + strCpu[1] + ";核心数:" + strCpu[2];
             arrreturn[4] = "OS:" + nodelist[9].InnerText;//OS信息
            arrreturn[5] = "安装路径:" + nodelist[10].InnerText;//安装路径信息
            // The database file name is appended to node 10's text with no separator added.
            DBFilePath.Value = nodelist[10].InnerText + "db\\zenteren5.mdb";//设置DBPath
            arrreturn[6] = "安装盘可用空间:" + nodelist[11].InnerText;//安装盘空间信息
            arrreturn[7] = ".Net版本:" + nodelist[22].InnerText;
            return String.Join("<br />", arrreturn);
        }
      
      
    
}
