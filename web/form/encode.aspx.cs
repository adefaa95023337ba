/// <summary>
/// Writes diagnostic output about Chinese text encodings: the code page 936 bytes of one character,
/// each UTF-16 code unit of that character, and the "cn" request value URL-decoded as GB2312.
/// </summary>
public class Form_encode : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return (System.Web.Profile.DefaultProfile)Context.Profile;
        }
    }

    protected System.Web.HttpApplication ApplicationInstance {
        get {
            return Context.ApplicationInstance;
        }
    }
    protected void Page_Load(object sender, System.EventArgs e)
    {
        string v = "v0=%D6%D0%B9%FA";
        v = Request["cn"];

        string HeaderName = System.Text.Encoding.GetEncoding(950).HeaderName.ToString();
        System.Text.EncodingInfo[] allEncoding = System.Text.Encoding.GetEncodings();
        for (int i = 0; i < allEncoding.Length; i++)
        {
        }

        HeaderName = System.Text.Encoding.GetEncoding("gbk").CodePage.ToString();

        HeaderName = "中";
        // Each byte is written in decimal followed by a colon, with no separator between
        // characters.
        byte[] aBytes = System.Text.Encoding.GetEncoding(936).GetBytes(HeaderName);
        for (int i = 0; i < aBytes.Length;i++ )
        {
            Response.Write(aBytes[i].ToString()+":");
        }
        string zhong = "中";
        char[] ch = zhong.ToCharArray();
        foreach (char c in ch)
        {
            // Converting a char gives its UTF-16 code unit value, one per line.
            int i = System.Convert.ToInt32(c);
            Response.Write(i.ToString()+"<BR>");
        }
        {
            // Percent escapes are turned into bytes and read as GB2312 text.
            string sDecoded = System.Web.HttpUtility.UrlDecode(v, System.Text.Encoding.GetEncoding("GB2312"));
            // HTML-encoding makes characters such as < and & display as text.
            Response.Write(System.Web.HttpUtility.HtmlEncode(sDecoded));

        }

    }
}
