/*
 * Turns the request's numeric code parameter into a message that is appended to the MSG element's
 * markup and used as the page title. Codes outside 100–199 fall back to the unknown-error text at
 * 199.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class Form_error : System.Web.UI.Page {
    protected HtmlGenericControl MSG;
    protected Form_Bottom Top1;

    protected void Page_Load(object sender, EventArgs e) {
        int code = 0;
        try {
            // A missing parameter converts to 0, which the range check then turns into 199.
            code = Convert.ToInt32(Request["code"]);
        } catch {
            // Non-numeric or overflowing input lands here and gets the unknown-error text.
            code = 199;
        }
        if (code > 199 || code < 100) {
            code = 199;
        }
        // Sized 200 so that 199 is the highest valid index; codes in range without an entry, such
        // as 109, stay null.
        string[] msg = new string[200];
        msg[100] = "非法的表单id";
        msg[101] = "未找到问卷";
        msg[102] = "问卷未生成";
        msg[103] = "问卷未启用";
        msg[104] = "问卷过期";
        msg[105] = "未到开启日期";
        msg[106] = "ip甄别到不在允许的范围";
        msg[107] = "ip甄别到处于禁止的范围";
        msg[108] = "答卷已满";
        msg[111] = "需要开启Cookie支持，客户端并没有实现，请返回问卷后刷新问卷";
        msg[112] = "多次输入问卷密码错误，被系统禁止";
        msg[113] = "一次性密码错误";
        msg[114] = "不被允许回答";
        msg[115] = "有题目重复";
        msg[116] = "超出配额";
        msg[117] = "问卷配额中设置了单选题等于多个值，这是不允许的，可以使用\"包含于\"关系来实现。";
        msg[118] = "问卷配额中设置了单选题不等于多个值，这是不允许的，可以使用\"不包含于\"关系来实现。";
        msg[119] = "不在允许的IP地址或者IP段";
        msg[120] = "需要输入验证码";
        msg[121] = "验证码不正确";
        msg[122] = "此IP已经提交过问卷";
        msg[130] = "文件类型不在所允许的列表内";
        msg[131] = "文件类型处于所禁止的列表内";
        msg[132] = "提交表单时上传的文件超出了问卷所设定允许的最大值";
        msg[133] = "修改了不属于自己的问卷数据";
        msg[134] = "错误代码:134";
        msg[135] = "上传了系统不允许的文件类型";
        msg[136] = "问卷已删除";
        msg[137] = "软件未注册";
        msg[138] = "已经回答过此问卷";
        msg[139] = "设置了不允许会员重复答卷，但会员并没有登录";
        msg[199] = "未知的错误";
        // Appended as HTML after the element's existing content; a null entry adds only the line
        // break.
        MSG.InnerHtml = MSG.InnerHtml + msg[code] + "<br />";
        this.Header.Title = msg[code];
    }
}
