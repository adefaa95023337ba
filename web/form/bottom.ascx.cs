using System;

/// <summary>
/// The bottom user control (bottom.ascx) that error.aspx and crating.aspx place on their pages.
/// </summary>
public class Form_Bottom : System.Web.UI.UserControl
{
}
