/*
 * Serves a form item's rating as XML by fetching the statistics for the requested form, item and
 * user, then filling the numbered placeholders of the reply's template text before writing it out.
 */
#pragma warning disable 1591

using System;
using System.Xml;

/// <summary>
/// Form_getRating 的控制标记类。
/// </summary>
public partial class Form_getRating : System.Web.UI.Page {

    protected void Page_Load(object sender, EventArgs e) {
        ZENTERENUnits.ZENTERENUser user = new ZENTERENUnits.ZENTERENUser();
        int userId = user.checkUserLogin(true);
        int formId = 0;
        int itemId = 0;
        try {
            // A non-numeric fid writes the "Error F" reply. A missing fid leaves formId at 0,
            // because Convert.ToInt32 maps a null string to 0. The id parameter below is handled
            // the same way, with "Error D".
            formId = Convert.ToInt32(Request["fid"]);
        } catch {
            ZENTERENUnits.tools.writeXMLStr("<R>Error F</R>");
        }
        try {
            itemId = Convert.ToInt32(Request["id"]);
        } catch {
            ZENTERENUnits.tools.writeXMLStr("<R>Error D</R>");
        }
        // A user id of 0 is passed as -1.
        ZENTERENUnits.FormStatistics statistics = new ZENTERENUnits.FormStatistics(formId, userId == 0 ? -1 : userId, 0, true);
        string ratingXml = statistics.getRatingResult(itemId);
        // Without a stat or form the reply ("Not Stat"/"Not Data") is written as it is.
        if (!statistics.isStatSuccess_ || !statistics.isHasForm_) {
            ZENTERENUnits.tools.writeXMLStr(ratingXml);
        }
        ZENTERENUnits.tools.writeXMLStr(createResult(ratingXml).OuterXml);
    }

    protected XmlDocument createResult(string s) {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(s);
        XmlNodeList nodes = doc.FirstChild.ChildNodes;
        XmlElement element;
        // The root's second child holds the template text, and its first child is not read.
        string text = nodes[1].FirstChild.InnerText;
        for (int i = 2; i < nodes.Count; i++) {
            element = (XmlElement)nodes[i];
            // Each child from index 2 onward must be an element and fills placeholder number i -
            // 1. For example, nodes[2] replaces [$Result1$] with its text and [$Point1$] with its
            // Point attribute.
            text = text.Replace("[$Result" + Convert.ToString(i - 1) + "$]", element.InnerText);
            text = text.Replace("[$Point" + Convert.ToString(i - 1) + "$]", element.GetAttribute("Point"));
        }
        nodes[1].FirstChild.InnerText = text;
        return doc;
    }
}

#pragma warning restore 1591
