/*
 * Tests sign-in and the pages around it over HTTP with Browser, and checks the database directly
 * with Site.Sql. It covers sign-in result codes, the session and name cookie, the check-code
 * image, sign-out, password change, the limit and account pages, and administrator-only pages.
 * Each test creates its own users with Survey.AddUser, under names beginning auth_, so no two
 * tests share an account. SubmitLogin answers with a number in an R element, and each test ties
 * one number to one case.
 */
using System.Text.RegularExpressions;
using System.Xml;
using NUnit.Framework;

namespace ZENTERENTests
{
    /// <summary>Sign-in, check code, sign-out, password change, limits and the administrator check.</summary>
    [TestFixture]
    public class AuthTests
    {
        /// <summary>
        /// Sends an empty check code without the usecc field, which the successful sign-in below
        /// shows is accepted.
        /// </summary>
        static string Login(Browser b, string name, string pwd)
        {
            return b.Post("user/SubmitLogin.aspx", "UserName", name, "PassWord", pwd, "CheckCode", "");
        }

        [Test]
        public void SignInAnswersByUserAndPasswordAndOpensASession()
        {
            // The non-ASCII character in the name tests its encoding in the cookie and in the page
            // script.
            int uid = Survey.AddUser("auth_in张", "pw1", 2);
            Browser b = new Browser();
            // Code 1 is an unknown user and code 2 a wrong password.
            Assert.AreEqual("<R>1</R>", Login(b, "auth_nobody", "pw1"));
            Assert.AreEqual("<R>2</R>", Login(b, "auth_in张", "wrong"));
            b.Get("form/main.aspx");
            Assert.AreEqual(302, b.Status, "no session after a refused sign-in");

            Assert.AreEqual("<R>0</R>", Login(b, "auth_in张", "pw1"));
            // The cookie holds the name URL-escaped, and UnescapeDataString restores it.
            Assert.AreEqual("auth_in张", System.Uri.UnescapeDataString(b.Cookie("UserName5")));
            StringAssert.Contains("$M.UID=" + uid + ";$M.UN='auth_in张';", b.Get("form/main.aspx"));
            Assert.AreEqual(200, b.Status);
            // LoginNum is 1 after one successful sign-in, so the earlier wrong-password attempt
            // did not count.
            Assert.AreEqual("1", Site.Sql("SELECT LoginNum FROM UT WHERE UID=" + uid + ";"));
            StringAssert.Contains("SubmitLogin.aspx", b.Get("user/default.aspx"), "the sign-in page still shows its form");
        }

        [Test]
        public void SignInRefusesDeletedDisabledOrExpiredUsersAndDisabledGroups()
        {
            // Status 0 makes this group disabled.
            Site.Sql("INSERT INTO UserGroup(GroupName,LimitContent,IsDefault,Status,UserNum) VALUES('auth_off','',0,0,0);");
            int gid = int.Parse(Site.Sql("SELECT GID FROM UserGroup WHERE GroupName='auth_off';"));
            int deleted = Survey.AddUser("auth_del", "pw1", 2), disabled = Survey.AddUser("auth_dis", "pw1", 2);
            Survey.AddUser("auth_grp", "pw1", gid);
            int expired = Survey.AddUser("auth_exp", "pw1", 2);
            // One Sql call runs three updates separated by semicolons. Status 2 marks the user as
            // deleted and Status 0 as disabled.
            Site.Sql("UPDATE UT SET Status=2 WHERE UID=" + deleted + "; UPDATE UT SET Status=0 WHERE UID=" + disabled +
                "; UPDATE UT SET ExpireDate='1/1/2020' WHERE UID=" + expired + ";");
            Browser b = new Browser();
            // The codes run 3 to 6 for a deleted user, a disabled user, a disabled group and an
            // expired user, in that order.
            Assert.AreEqual("<R>3</R>", Login(b, "auth_del", "pw1"));
            Assert.AreEqual("<R>4</R>", Login(b, "auth_dis", "pw1"));
            Assert.AreEqual("<R>5</R>", Login(b, "auth_grp", "pw1"));
            Assert.AreEqual("<R>6</R>", Login(b, "auth_exp", "pw1"));
            b.Get("form/main.aspx");
            Assert.AreEqual(302, b.Status);
        }

        [Test]
        public void CheckCodeImageGivesTheCodeThatSignInAsksFor()
        {
            Survey.AddUser("auth_cc", "pw1", 2);
            Browser b = new Browser();
            b.Get("form/checkcode.aspx");
            Assert.AreEqual(200, b.Status);
            Assert.AreEqual("image/png", b.ContentType);
            // Checks the first four bytes of the PNG file signature.
            CollectionAssert.AreEqual(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new byte[] { b.Bytes[0], b.Bytes[1], b.Bytes[2], b.Bytes[3] });
            string code = b.Cookie("CheckCode");
            StringAssert.IsMatch("^[0-9]{4}$", code);

            // Picks a four-digit code that is sure to differ from the real one.
            string wrong = code == "0000" ? "1111" : "0000";
            // With usecc=yes the code is checked, and a wrong code gives 7.
            Assert.AreEqual("<R>7</R>", b.Post("user/SubmitLogin.aspx", "UserName", "auth_cc", "PassWord", "pw1", "CheckCode", wrong, "usecc", "yes"));
            // Fetches a fresh image and code before the correct sign-in.
            b.Get("form/checkcode.aspx");
            code = b.Cookie("CheckCode");
            Assert.AreEqual("<R>0</R>", b.Post("user/SubmitLogin.aspx", "UserName", "auth_cc", "PassWord", "pw1", "CheckCode", code, "usecc", "yes"));
            // Sending the same code again is refused.
            Assert.AreEqual("<R>7</R>", b.Post("user/SubmitLogin.aspx", "UserName", "auth_cc", "PassWord", "pw1", "CheckCode", code, "usecc", "yes"),
                "a code serves one sign-in only");
        }

        [Test]
        public void PagesRefuseVisitorsAndSignOutEndsTheSession()
        {
            Survey.AddUser("auth_out", "pw1", 2);
            Browser b = new Browser();
            b.Get("form/main.aspx");
            Assert.AreEqual(302, b.Status);
            StringAssert.EndsWith("/user/default.aspx", b.Location);
            // For a visitor, the limit page returns an empty body rather than a redirect.
            Assert.AreEqual("", b.Get("form/getMyLimit.aspx"));

            b = Browser.SignedIn("auth_out", "pw1");
            // Keeps the session cookie from before sign-out so it can be sent again afterwards.
            System.Net.Cookie session = b.Cookies.GetCookies(new System.Uri(Browser.Url))["ASP.NET_SessionId"];
            b.Get("user/logout.aspx");
            Assert.AreEqual(302, b.Status);
            StringAssert.EndsWith("/user/default.aspx", b.Location);
            Assert.IsNull(b.Cookie("UserName5"));
            // Sending the old session ID again still ends in a redirect, which shows the server
            // ended the session and did not just clear a cookie.
            b.Cookies.Add(new System.Uri(Browser.Url), new System.Net.Cookie(session.Name, session.Value));
            b.Get("form/main.aspx");
            Assert.AreEqual(302, b.Status);
            StringAssert.EndsWith("/user/default.aspx", b.Location);
        }

        [Test]
        public void ChangePasswordReplacesTheOldOne()
        {
            int uid = Survey.AddUser("auth_pwd", "old1", 2);
            Browser b = Browser.SignedIn("auth_pwd", "old1");
            // ModifyPWD answers Empty for a blank new password and Error for a wrong current one.
            Assert.AreEqual("Empty", b.Post("form/ModifyPWD.aspx", "PWD", "old1", "NewPWD", ""));
            Assert.AreEqual("Error", b.Post("form/ModifyPWD.aspx", "PWD", "bad", "NewPWD", "new1"));
            Assert.AreEqual("OK", b.Post("form/ModifyPWD.aspx", "PWD", "old1", "NewPWD", "new1"));
            // The stored password is the Survey.MD5 hash of the new text.
            Assert.AreEqual(Survey.MD5("new1"), Site.Sql("SELECT PassWord FROM UT WHERE UID=" + uid + ";"));
            // The old password now fails as a wrong password, code 2, and the last call signs in
            // with the new one.
            Assert.AreEqual("<R>2</R>", Login(new Browser(), "auth_pwd", "old1"));
            Browser.SignedIn("auth_pwd", "new1");
        }

        [Test]
        public void MyLimitAndAccountShowTheGroup()
        {
            Survey.AddUser("auth_lim", "pw1", 2);
            Browser b = Browser.SignedIn("auth_lim", "pw1");
            string xml = b.Get("form/getMyLimit.aspx");
            StringAssert.StartsWith("text/xml", b.ContentType);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // The Module elements come from limit.config.
            Assert.IsNotNull(doc.SelectSingleNode("Root/Module[@Name='CreateForm']/Item[@Name='Num']"), "limit.config");
            Assert.AreEqual("False", ((XmlElement)doc.SelectSingleNode("Root/MyLimit")).GetAttribute("IsAdmin"));
            // The user's group 2 allows 20 forms.
            Assert.AreEqual("20", ((XmlElement)doc.SelectSingleNode("Root/MyLimit/CreateForm")).GetAttribute("Num"));
            Assert.AreEqual("", doc.SelectSingleNode("Root/Soft").InnerText);

            string acc = b.Get("form/getmyaccount.aspx");
            // The account script starts with the user name, two more fields and the group name
            // Users.
            StringAssert.IsMatch(@"^\$Acc\.Account='auth_lim;[^;']*;[^;']*;Users;", acc);
        }

        [Test]
        public void AdminPagesAndLimitsRefuseAPlainUser()
        {
            // Inside the SQL literal the doubled quotes become single quotes, so the group allows
            // only one form.
            Site.Sql("INSERT INTO UserGroup(GroupName,LimitContent,IsDefault,Status,UserNum) VALUES('auth_one','<CreateForm Num=''1''/>',0,1,0);");
            string gid = Site.Sql("SELECT GID FROM UserGroup WHERE GroupName='auth_one';");
            int uid = Survey.AddUser("auth_low", "pw1", int.Parse(gid));
            Browser b = Browser.SignedIn("auth_low", "pw1");
            Assert.AreEqual("<R>Not Admin</R>", b.Get("form/getmemberlist.aspx"));
            // The same page works for the administrator.
            StringAssert.DoesNotContain("Not Admin", Browser.Admin().Get("form/getmemberlist.aspx"));

            Survey.Save(b, Survey.Xml("auth first"));
            string r = b.Post("form/SaveForm.aspx", "FID", "0", "XMLData", Survey.Xml("auth second"));
            // The second save is refused with an answer starting -1|, and only one form remains
            // stored for the user.
            StringAssert.IsMatch("^-1\\|", r);
            Assert.AreEqual("1", Site.Sql("SELECT COUNT(*) FROM Form WHERE UID=" + uid + ";"));
        }
    }
}
