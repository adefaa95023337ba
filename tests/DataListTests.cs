/*
 * Drives the survey site's list, member, department, settings and mail pages through Browser
 * sessions, and checks their XML or text replies against rows read straight from the database with
 * Site.Sql. Load, Texts and Figures turn a reply into short strings that are easy to compare.
 * Slice predicts which ids a page should hold, given a newest-first id list taken from the
 * database. Each test makes its own users, surveys, members or departments under a distinct name
 * prefix, and filters by that prefix where it checks fixed counts. Tests that read a whole table
 * compute the expected page from the table's current rows. The mail test points the saved settings
 * at a small SMTP server on a background thread and then reads the recorded session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using NUnit.Framework;

namespace ZENTERENTests
{
    /// <summary>
    /// The database under the pages and the paged lists, departments, system information, IP-area rule and
    /// new-answer e-mail.
    /// </summary>
    [TestFixture]
    public class DataListTests
    {
        /// <summary>
        /// Parses a reply. A reply that is not well-formed XML makes LoadXml throw, which fails the
        /// test at that point.
        /// </summary>
        static XmlDocument Load(string xml)
        {
            XmlDocument d = new XmlDocument();
            d.LoadXml(xml);
            return d;
        }

        /// <summary>The texts of the nodes at path, joined with ','.</summary>
        static string Texts(string xml, string path)
        {
            List<string> l = new List<string>();
            // The path starts at the root element name, such as DataInfo/D/FID. Nodes come back in
            // document order, and no match gives an empty string, which the past-the-end checks
            // rely on.
            foreach (XmlNode x in Load(xml).SelectNodes(path)) l.Add(x.InnerText);
            return string.Join(",", l.ToArray());
        }

        /// <summary>
        /// Renders the root name and its paging attributes. For example, five rows in pages of two,
        /// viewed at page one, give "DataInfo 5/2/1/3". A missing attribute adds an empty field.
        /// </summary>
        static string Figures(string xml)
        {
            XmlElement r = Load(xml).DocumentElement;
            return r.Name + " " + r.GetAttribute("Total") + "/" + r.GetAttribute("PageSize") + "/" + r.GetAttribute("PageNo") + "/" + r.GetAttribute("PageCount");
        }

        /// <summary>The ids page p of size ps holds, oldest first: its slice of the newest-first list, cut at the counted total.</summary>
        static string Slice(string[] newestFirst, int page, int ps, int total = int.MaxValue)
        {
            List<string> l = new List<string>();
            // The end bound is the smallest of the page end, the total and the array length, so a
            // last page comes out shorter and a page past the end gives "". Trace: page 2 of size
            // 2 over 9,8,7,6,5 takes indexes 2 and 3 (7 then 6), and Insert(0) reverses them to
            // "6,7".
            for (int i = (page - 1) * ps; i < Math.Min(page * ps, Math.Min(total, newestFirst.Length)); i++) l.Insert(0, newestFirst[i]);
            return string.Join(",", l.ToArray());
        }

        [Test]
        public void SavedSurveysReadBackAndPageNewestFirstInOwnList()
        {
            Survey.AddUser("dl_list", "pw1", 2);
            Browser u = Browser.SignedIn("dl_list", "pw1");
            int[] f = new int[5];
            // Five saved but unpublished surveys, so f[4] is the newest.
            for (int i = 0; i < 5; i++) f[i] = Survey.Save(u, Survey.Xml("dl list " + i));

            string source = u.Get("form/getformsource.aspx?fid=" + f[2]);
            XmlElement F = Load(source).DocumentElement;
            // EditStatus 0 marks a survey that was saved but not published, and item 2's IN comes
            // from the sample body that Survey.Xml builds.
            Assert.AreEqual(f[2] + "|dl list 2|0|Fruits", F.GetAttribute("FID") + "|" + F.GetAttribute("FN") + "|" + F.GetAttribute("EditStatus") + "|" +
                ((XmlElement)F.SelectSingleNode("P/I[@IID='2']")).GetAttribute("IN"));
            Assert.AreEqual("dl list 2", Site.Sql("SELECT FormName FROM Form WHERE FID=" + f[2] + ";"));
            // The source page refuses even the administrator when the survey belongs to another
            // user.
            Assert.AreEqual("not data", Browser.Admin().Get("form/getformsource.aspx?fid=" + f[2]), "another user's survey");

            string p1 = u.Get("form/getformlist.aspx?p=1&ps=2");
            // Five surveys in pages of two make three pages. Page one holds the two newest, f[3]
            // and f[4], listed oldest first.
            Assert.AreEqual("DataInfo 5/2/1/3", Figures(p1));
            Assert.AreEqual(f[3] + "," + f[4], Texts(p1, "DataInfo/D/FID"));
            Assert.AreEqual("dl list 3,dl list 4", Texts(p1, "DataInfo/D/FormName"));
            Assert.AreEqual(f[0].ToString(), Texts(u.Get("form/getformlist.aspx?p=3&ps=2"), "DataInfo/D/FID"), "last, shorter page");
            Assert.AreEqual("", Texts(u.Get("form/getformlist.aspx?p=4&ps=2"), "DataInfo/D/FID"), "past the end");
            // With t=1 and no page size, the reply falls back to pages of 10, and it reports
            // PageCount 0 when nothing matches.
            Assert.AreEqual("DataInfo 0/10/1/0", Figures(u.Get("form/getformlist.aspx?t=1")), "none published");
        }

        [Test]
        public void RandomSampleTakesAtMostTheAnswersAndStopsAtTheGroupLimit()
        {
            // The group's LimitContent lets its members make random samples (Premit 1) but only
            // one of them (Num 1), which is the limit hit further down. Doubled single quotes
            // escape the quotes inside the SQL string.
            Site.Sql("INSERT INTO UserGroup(GroupName,LimitContent,IsDefault,Status,UserNum) VALUES('dl_ran','<CreateForm Num=''5''/><RandomData Premit=''1'' Num=''1''/>',0,1,0);");
            int uid = Survey.AddUser("dl_ran", "pw1", int.Parse(Site.Sql("SELECT GID FROM UserGroup WHERE GroupName='dl_ran';")));
            // Makes the user's folder under form/ud, where published survey pages sit (see the
            // u1/f<fid>.aspx paths elsewhere).
            Directory.CreateDirectory(Site.File("form/ud/u" + uid));
            Browser u = Browser.SignedIn("dl_ran", "pw1");
            int fid = Survey.Publish(u, Survey.Xml("dl ran"));
            for (int i = 0; i < 3; i++) Survey.Answer(fid, 5, "7", "r" + i, 20 + i);

            // Asks for five answers when only three exist, so the sample takes all three and
            // records Num 3.
            Assert.AreEqual("<R>OK</R>", u.Post("form/dorandata.aspx", "XMLData", "Add|" + fid + "|5|all of them"));
            // The || operator is SQLite string concatenation, so one row comes back as a
            // '|'-joined line.
            string[] row = Site.Sql("SELECT UID||'|'||RanName||'|'||Num||'|'||IDValue FROM RanData WHERE FID=" + fid + ";").Split('|');
            Assert.AreEqual(new[] { uid.ToString(), "all of them", "3" }, new[] { row[0], row[1], row[2] });
            string[] ids = row[3].Split(',');
            // The ids are sorted first because the sample may list them in any order. They are 1
            // to 3 because the survey's answer table is new.
            Array.Sort(ids);
            Assert.AreEqual(new[] { "1", "2", "3" }, ids, "every answer once");
            StringAssert.Contains("Num='3'  IDValue='" + row[3] + "' >all of them</I>", u.Get("form/getranData.aspx?fid=" + fid));

            // The group's limit of one sample refuses a second one, and the count check below
            // shows that no row was written.
            Assert.AreEqual("<R>Exceed Num</R>", u.Post("form/dorandata.aspx", "XMLData", "Add|" + fid + "|1|one more"));
            Assert.AreEqual("1", Site.Sql("SELECT COUNT(*) FROM RanData WHERE FID=" + fid + ";"));
        }

        [Test]
        public void OncePasswordsAreCreatedInBatchesAndCounted()
        {
            int uid = Survey.AddUser("dl_psw", "pw1", 2);
            Browser u = Browser.SignedIn("dl_psw", "pw1");
            string fid = Survey.Save(u, Survey.Xml("dl psw")).ToString();
            Assert.AreEqual("CreateComplete", u.Post("form/createoncepsw.aspx", "FID", fid, "Action", "Create"));
            Assert.AreEqual("100|0", u.Post("form/createoncepsw.aspx", "FID", fid, "Action", "GetNum"));
            // Checks 100 rows, all distinct, the shortest 11 characters long, none marked used,
            // and all of them starting with 'a'.
            Assert.AreEqual("100|100|11|0", Site.Sql("SELECT COUNT(*)||'|'||COUNT(DISTINCT PSW)||'|'||MIN(LENGTH(PSW))||'|'||SUM(UseStatus) FROM OncePSW WHERE FID=" +
                fid + " AND UID=" + uid + " AND PSW LIKE 'a%';"));
        }

        [Test]
        public void PublicListHoldsOnlyPublishedActiveUndeletedSurveys()
        {
            Browser b = Browser.Admin();
            int open = Survey.Publish(b, Survey.Xml("dl public open"));
            int closed = Survey.Publish(b, Survey.Xml("dl public closed"));
            // XMLData=0 sets the survey inactive.
            b.Get("form/doformactive.aspx?FID=" + closed + "&XMLData=0");
            int deleted = Survey.Publish(b, Survey.Xml("dl public deleted"));
            b.Get("form/getFormList_Manage.aspx?a=logicdel&fid=" + deleted);
            int draft = Survey.Save(b, Survey.Xml("dl public draft"));

            // The rows the public list should show, newest first. open is the newest of the four
            // surveys made here that qualifies, so it heads the list.
            string[] listed = Site.Sql("SELECT FID FROM Form WHERE EditStatus=2 AND ActiveStatus=1 AND LogicDel=0 ORDER BY FID DESC;").Split('\n');
            Assert.AreEqual(open.ToString(), listed[0]);
            // An anonymous Browser, with a page size large enough to put every public survey on
            // one page.
            string all = new Browser().Get("form/getformlistxml.aspx?ps=1000");
            Assert.AreEqual(Slice(listed, 1, 1000), Texts(all, "DataInfo/D/FID"));
            StringAssert.Contains("<FID>" + open + "</FID><UID>1</UID><FormName>dl public open</FormName>", all);
            foreach (int fid in new[] { closed, deleted, draft })
                StringAssert.DoesNotContain("<FID>" + fid + "</FID>", all);
            // The number of the last page at two per page is the row count rounded up to whole
            // pages. For example, five rows give 3, and that page holds a single id.
            int last = (listed.Length + 1) / 2;
            Assert.AreEqual(Slice(listed, last, 2), Texts(new Browser().Get("form/getformlistxml.aspx?ps=2&p=" + last), "DataInfo/D/FID"));
        }

        [Test]
        public void ManageListFiltersPagesAndLogicallyDeletesAndRestores()
        {
            int uid = Survey.AddUser("dl_manage", "pw1", 2);
            Browser u = Browser.SignedIn("dl_manage", "pw1");
            int[] f = new int[3];
            for (int i = 0; i < 3; i++) f[i] = Survey.Save(u, Survey.Xml("dl manage " + i));
            Browser b = Browser.Admin();
            // Restricts the list to dl_manage's surveys and leaves the name, status and
            // delete-status filters empty. The Replace calls below fill in one of the empty
            // filters.
            string query = "form/getFormList_Manage.aspx?ps=2&QueryFormUseFilter=1&QueryFormName=&QueryFormStatus=&QueryFormDelStatus=&QueryFormUser=dl_manage";

            string p1 = b.Get(query + "&p=1");
            Assert.AreEqual("DataInfo 3/2/1/2", Figures(p1));
            Assert.AreEqual(f[1] + "," + f[2], Texts(p1, "DataInfo/D/FID"));
            Assert.AreEqual("dl_manage,dl_manage", Texts(p1, "DataInfo/D/UserName"));
            Assert.AreEqual(f[0].ToString(), Texts(b.Get(query + "&p=2"), "DataInfo/D/FID"));

            // A plain user can neither delete nor list here, and the LogicDel check right after
            // shows that the refused delete changed nothing.
            Assert.AreEqual("<R>Not Admin</R>", u.Get("form/getFormList_Manage.aspx?a=logicdel&fid=" + f[0]));
            Assert.AreEqual("<R>Not Admin</R>", u.Get(query + "&p=1"));
            Assert.AreEqual("0\n0\n0", Site.Sql("SELECT LogicDel FROM Form WHERE UID=" + uid + " ORDER BY FID;"));
            // Takes several ids at once as a list of single-quoted, comma-separated values, which
            // marks f[0] and f[2].
            b.Get("form/getFormList_Manage.aspx?a=logicdel&fid='" + f[0] + "','" + f[2] + "'");
            Assert.AreEqual("1\n0\n1", Site.Sql("SELECT LogicDel FROM Form WHERE UID=" + uid + " ORDER BY FID;"));
            // DelStatus=1 narrows the list to the logically deleted surveys.
            Assert.AreEqual(f[0] + "," + f[2], Texts(b.Get(query.Replace("DelStatus=", "DelStatus=1")), "DataInfo/D/FID"));
            // The name filter "manage 1" matches only "dl manage 1", a part of the name.
            Assert.AreEqual(f[1].ToString(), Texts(b.Get(query.Replace("Name=", "Name=manage%201")), "DataInfo/D/FID"));
            // restore clears LogicDel for f[2] only, leaving f[0] deleted.
            b.Get("form/getFormList_Manage.aspx?a=restore&fid=" + f[2]);
            Assert.AreEqual("1\n0\n0", Site.Sql("SELECT LogicDel FROM Form WHERE UID=" + uid + " ORDER BY FID;"));
        }

        [Test]
        public void MemberListsPageMemberInformationShowsOneAndAdminPagesRefuseOthers()
        {
            Site.Sql("INSERT INTO Dep(DepName,ParentID,OrderID) VALUES('dl member dep',0,9);");
            string did = Site.Sql("SELECT DID FROM Dep WHERE DepName='dl member dep';");
            // Members 1, 3 and 5 go in the new department and 2 and 4 in department 0.
            for (int i = 1; i <= 5; i++)
                Site.Sql("INSERT INTO GUTable(GUUserName,Name,Dep,Status,RegDate) VALUES('dl_m" + i + "@dl.test','Member " + i + "'," + (i % 2 == 1 ? did : "0") + ",1,'1/2/2026');");
            // mids is newest first, so mids[0] is dl_m5 and mids[4] is dl_m1.
            string[] mids = Site.Sql("SELECT MID FROM GUTable WHERE GUUserName LIKE 'dl_m%' ORDER BY MID DESC;").Split('\n');
            Browser b = Browser.Admin();

            string list = "form/getmemberlist.aspx?Status=-1&ps=2&GU=dl_m";
            string p1 = b.Get(list + "&p=1");
            Assert.AreEqual("DataInfo 5/2/1/3", Figures(p1));
            Assert.AreEqual(Slice(mids, 1, 2), Texts(p1, "DataInfo/D/MID"));
            Assert.AreEqual("dl_m4@dl.test,dl_m5@dl.test", Texts(p1, "DataInfo/D/GUUserName"));
            // dl_m4 is in department 0 and so gets an empty DepName, while dl_m5 gets the
            // department's name.
            Assert.AreEqual(",dl member dep", Texts(p1, "DataInfo/D/DepName"));
            Assert.AreEqual(mids[4], Texts(b.Get(list + "&p=3"), "DataInfo/D/MID"));
            // With the department filter and room for all five, only the odd members remain: m1,
            // m3 and m5, listed oldest first.
            Assert.AreEqual(mids[4] + "," + mids[2] + "," + mids[0], Texts(b.Get(list + "&ps=5&DID=" + did), "DataInfo/D/MID"), "department filter");

            // The e-mail list counts and lists the active members only; member information escapes its values.
            Site.Sql("INSERT INTO GUTable(GUUserName,Name,Status,RegDate) VALUES('dl_off@dl.test','Lee & Co',0,'1/2/2026');");
            // The expected e-mail list is built from the active members only, so dl_off, added
            // with Status 0, is left out.
            string[] all = Site.Sql("SELECT MID FROM GUTable WHERE Status=1 ORDER BY MID DESC;").Split('\n');
            int last = (all.Length + 1) / 2;
            // dl_off is the newest row but is inactive, so page one still shows dl_m4 and dl_m5.
            Assert.AreEqual("dl_m4@dl.test,dl_m5@dl.test", Texts(b.Get("form/getMemberList_Email.aspx?ps=2&p=1"), "DataInfo/D/GUUserName"));
            Assert.AreEqual(Slice(all, last, 2), Texts(b.Get("form/getMemberList_Email.aspx?ps=2&p=" + last), "DataInfo/D/MID"));
            string off = Site.Sql("SELECT MID FROM GUTable WHERE GUUserName='dl_off@dl.test';");
            Assert.AreEqual("Lee & Co", Load(b.Get("form/getmemberinformation.aspx?MID=" + off)).SelectSingleNode("R/name").InnerText);

            string info = b.Get("form/getmemberinformation.aspx?MID=" + mids[2]);
            // Member information lists mid, guusername, name and dep first, in that order.
            StringAssert.StartsWith("<R><mid>" + mids[2] + "</mid><guusername>dl_m3@dl.test</guusername><name>Member 3</name><dep>" + did + "</dep>", info);
            // An unknown MID gives an empty R element rather than an error.
            Assert.AreEqual("<R></R>", b.Get("form/getmemberinformation.aspx?MID=0"));
            Survey.AddUser("dl_plain", "pw1", 2);
            Browser plain = Browser.SignedIn("dl_plain", "pw1");
            // The page is passed as the assertion message so a failure names the page that let the
            // plain user in.
            foreach (string page in new[] { list, "form/getMemberList_Email.aspx", "form/getmemberinformation.aspx?MID=" + mids[2], "form/getdeplist.aspx", "form/getMySystemInfo.aspx" })
                Assert.AreEqual("<R>Not Admin</R>", plain.Get(page), page);
        }

        [Test]
        public void DepartmentTreeAndScriptHoldADepartmentWithItsChild()
        {
            Site.Sql("INSERT INTO Dep(DepName,ParentID,OrderID) VALUES('dl sales',0,5);");
            string top = Site.Sql("SELECT DID FROM Dep WHERE DepName='dl sales';");
            // The child's ParentID is the new top department's DID.
            Site.Sql("INSERT INTO Dep(DepName,ParentID,OrderID) VALUES('dl east'," + top + ",1);");
            string child = Site.Sql("SELECT DID FROM Dep WHERE DepName='dl east';");
            Browser b = Browser.Admin();

            XmlDocument tree = Load(b.Get("form/getdeplist.aspx"));
            // The tree's root element carries DID 0, and the top departments are nested under it.
            Assert.AreEqual("0", tree.DocumentElement.GetAttribute("DID"));
            // The child sits as a Dep element inside its parent's element.
            XmlElement east = (XmlElement)tree.SelectSingleNode("Dep/Dep[@DepName='dl sales']/Dep");
            Assert.AreEqual(child + "|dl east|" + top, east.GetAttribute("DID") + "|" + east.GetAttribute("DepName") + "|" + east.GetAttribute("ParentID"));

            string js = b.Get("form/getdepjs.aspx");
            StringAssert.StartsWith("var depRootID=0;var depRootName='", js);
            // The script writes each department as an array of DID, quoted name, ParentID and
            // OrderID.
            StringAssert.Contains("[" + top + ",'dl sales',0,5]", js);
            StringAssert.Contains("[" + child + ",'dl east'," + top + ",1]", js);
        }

        [Test]
        public void SaveConfigWritesTheSettingsAndTheSiteKeepsItsDatabase()
        {
            Survey.AddUser("dl_config", "pw1", 2);
            // A plain user's save is refused before any setting is written.
            Assert.AreEqual("<R>Not Admin</R>", Browser.SignedIn("dl_config", "pw1").Post("form/saveConfig.aspx", "Logo", "x.gif"));
            // EmailPost is host:port, then the sender address, then the password, joined with '|'.
            Assert.AreEqual("保存完成", SaveConfig("127.0.0.1:2525|sender@example.org|pw"));
            // The saved Logo and Key values appear as value attributes in web.config.
            string web = File.ReadAllText(Site.File("web.config"));
            StringAssert.Contains("value=\"images/saved.gif\"", web);
            StringAssert.Contains("value=\"any key\"", web);
            // The save restarts the application; signing in again reads the database, and a Key setting registers nothing.
            string main = Browser.Admin().Get("form/main.aspx");
            StringAssert.Contains("src=\"images/saved.gif\"", main);
            StringAssert.Contains("display:block", main);
        }

        [Test]
        public void SystemInformationHasTheFieldsSetupReads()
        {
            XmlNodeList items = Load(Browser.Admin().Get("form/getMySystemInfo.aspx")).SelectNodes("R/I");
            Assert.AreEqual(23, items.Count);
            Assert.AreEqual("5.0", items[2].InnerText.Split('|')[1]);
            string[] cpu = items[8].InnerText.Split('|');
            Assert.AreEqual(3, cpu.Length);
            Assert.AreNotEqual("", cpu[0]);
            // Item 8 has three fields, and its third is the machine's processor count.
            Assert.AreEqual(Environment.ProcessorCount.ToString(), cpu[2]);
            StringAssert.Contains("Unix", items[9].InnerText);
            // Item 10 is the site folder written with backslashes and exactly one trailing
            // backslash.
            Assert.AreEqual(Site.Dir.Replace('/', '\\').TrimEnd('\\') + "\\", items[10].InnerText);
            StringAssert.IsMatch("^[0-9]+\\.[0-9] MB$", items[11].InnerText);
            StringAssert.IsMatch("^4\\.", items[22].InnerText);
        }

        [Test]
        public void IpAreaRuleLetsTheAllowedAreaInAndSendsOthersAway()
        {
            Browser b = Browser.Admin();
            string[] sw = Survey.Switches.Split('|');
            // Switch 13 turns on the IP-area rule for the survey.
            sw[13] = "1";
            string xml = Survey.Xml("dl ip", string.Join("|", sw), "");
            // The two surveys differ only in that the allowed one's area list also names Loopback.
            int allowed = Survey.Publish(b, xml.Replace("<IPArea></IPArea>", "<IPArea>WPrivate network|Loopback</IPArea>"));
            int refused = Survey.Publish(b, xml.Replace("<IPArea></IPArea>", "<IPArea>WPrivate network</IPArea>"));

            Browser visitor = new Browser();
            StringAssert.Contains("survey body", visitor.Get("form/ud/u1/f" + allowed + ".aspx"));
            Assert.AreEqual(200, visitor.Status);
            visitor.Get("form/ud/u1/f" + refused + ".aspx");
            // A refused visitor is redirected to the error page with code 106 instead of getting
            // the survey.
            Assert.AreEqual("/form/error.aspx?code=106", visitor.Location);
        }

        /// <summary>Saves the settings through saveConfig.aspx as the admin's settings page posts them.</summary>
        static string SaveConfig(string emailPost)
        {
            // Posts every field that the settings page sends. The Logo and Key values are the ones
            // the settings test looks for afterwards.
            return Browser.Admin().Post("form/saveConfig.aspx", "EmailPost", emailPost, "SMS", "",
                "Logo", "images/saved.gif", "SysSwitch", "1", "UseAd", "0", "Domain", "", "WebPageTitle", "Online Survey",
                "Key", "any key", "UserReg", "0", "GUReg", "0", "UserLevel", "0");
        }

        [Test]
        public void AnswerToASurveyWithTheNoticeOnMailsItsOwnerAndOthersMailNothing()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the saved settings.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            StringBuilder got = new StringBuilder();
            Thread server = new Thread(() => Smtp(listener, got));
            // A background thread cannot keep the test process alive if no mail ever arrives.
            server.IsBackground = true;
            server.Start();
            Assert.AreEqual("保存完成", SaveConfig("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "|notice@dl.test|pw"));
            InProcess.Call("user/default.aspx", "", typeof(PublishTests), "NewUser", "dl.owner@dl.test");
            Browser owner = Browser.SignedIn("dl.owner@dl.test", "pw");
            string[] sw = Survey.Switches.Split('|');
            // Switch 8 turns on the new-answer notice for the first survey only.
            sw[8] = "1";
            int noticed = PublishTests.PublishForm(owner, Survey.Xml("dl mailed survey", string.Join("|", sw), ""));
            int quiet = PublishTests.PublishForm(owner, Survey.Xml("dl quiet survey"));

            Assert.AreEqual("提交成功", PublishTests.Submit(new Browser(), noticed, 0, "I3", "Dee"));
            // The server thread ends after one session, so Join waiting up to ten seconds shows
            // that the notice mail was sent in full.
            Assert.IsTrue(server.Join(10000), "SMTP session ended");
            listener.Stop();
            string mail = got.ToString();
            StringAssert.Contains("MAIL FROM:<notice@dl.test>", mail);
            StringAssert.Contains("RCPT TO:<dl.owner@dl.test>", mail);
            StringAssert.Contains("Subject: New answer\r\n", mail);
            // The body starts right after the blank line that ends the base64 part's headers. The
            // marker is 10 characters long.
            string body = mail.Substring(mail.IndexOf("base64\r\n\r\n") + 10);
            // The body runs until the SMTP end-of-data line. Its base64 lines are joined back
            // before decoding as UTF-8.
            body = Encoding.UTF8.GetString(Convert.FromBase64String(body.Substring(0, body.IndexOf("\r\n.\r\n")).Replace("\r\n", "")));
            StringAssert.StartsWith("Hello dl.owner@dl.test, your survey dl mailed survey has a new answer and now holds 1 answers.", body);
            // The SMTP server is gone: a mail attempt for the survey without the notice would fail its submit.
            Assert.AreEqual("提交成功", PublishTests.Submit(new Browser(), quiet, 0, "I3", "Dee"));
        }

        /// <summary>A one-message SMTP server: answers each command and records the session.</summary>
        static void Smtp(TcpListener listener, StringBuilder got)
        {
            // Accepts a single connection and serves only that one session.
            using (TcpClient c = listener.AcceptTcpClient())
            using (StreamReader r = new StreamReader(c.GetStream(), Encoding.ASCII))
            using (StreamWriter w = new StreamWriter(c.GetStream(), Encoding.ASCII))
            {
                // AutoFlush sends each reply at once, and the client waits for every reply before
                // sending its next command.
                w.AutoFlush = true;
                // SMTP needs a 220 greeting before the client speaks.
                w.Write("220 dl.test\r\n");
                bool data = false;
                for (string line = r.ReadLine(); line != null; line = r.ReadLine())
                {
                    // Every line is recorded, the message text included, so the test can check
                    // both commands and content.
                    got.Append(line + "\r\n");
                    if (data)
                    {
                        // In data mode every line up to a lone "." is message text, and only that
                        // lone dot gets the 250 reply.
                        if (line == ".") { data = false; w.Write("250 OK\r\n"); }
                        continue;
                    }
                    // Commands are matched case-insensitively. Any command other than DATA and
                    // QUIT, such as HELO, MAIL or RCPT, gets a plain 250.
                    string cmd = line.ToUpperInvariant();
                    if (cmd.StartsWith("DATA")) { data = true; w.Write("354 go on\r\n"); }
                    else if (cmd.StartsWith("QUIT")) { w.Write("221 bye\r\n"); break; }
                    else w.Write("250 OK\r\n");
                }
            }
        }
    }
}
