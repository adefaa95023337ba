/// <summary>
/// The controls that maintainXML.aspx declares in its markup.
/// </summary>
public partial class Form_maintainXML
{
    protected System.Web.UI.HtmlControls.HtmlForm myxml;
    protected System.Web.UI.HtmlControls.HtmlInputHidden fid;
    protected System.Web.UI.HtmlControls.HtmlTextArea xml;
}
