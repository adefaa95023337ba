/*
 * Drives the site's remaining jobs through Browser sessions: answer deletion, random samples,
 * analysis page headers, the resource library and survey sharing, uploads, backups, the
 * answer-table upgrade, and a few small pages. Each test then checks the reply along with the
 * database or files it should have changed. Ids reads a survey's answer table Z<fid>. Unzip reads
 * an archive into a map from entry name to bytes, and the backup test uses it twice because the
 * backup nests one zip inside another. Most tests pair an allowed request with one refused for a
 * plain user or an anonymous visitor, then check that the refused one changed nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace ZENTERENTests
{
    /// <summary>Answer deletion, random samples, analysis headers, resource library, uploads, backup, upgrade, other pages.</summary>
    [TestFixture]
    public class SiteJobsTests
    {
        /// <summary>
        /// A published survey keeps its answers in the table Z followed by its id. An empty table
        /// yields an array holding one empty string.
        /// </summary>
        static string[] Ids(int fid)
        {
            return Site.Sql("SELECT ID FROM Z" + fid + " ORDER BY ID;").Split('\n');
        }

        static Dictionary<string, byte[]> Unzip(byte[] bytes)
        {
            Dictionary<string, byte[]> d = new Dictionary<string, byte[]>();
            ZipInputStream z = new ZipInputStream(new MemoryStream(bytes));
            // GetNextEntry returns null after the last entry, and CopyTo reads only the current
            // entry's data. A repeated entry name keeps the later bytes.
            for (ZipEntry e = z.GetNextEntry(); e != null; e = z.GetNextEntry())
            {
                MemoryStream ms = new MemoryStream();
                z.CopyTo(ms);
                d[e.Name] = ms.ToArray();
            }
            return d;
        }

        [Test]
        public void DeletingAnswersCountsThemAndLowersDataNum()
        {
            Browser b = Browser.Admin();
            int fid = Survey.Publish(b, Survey.Xml("sj deldata"));
            Survey.Answer(fid, 5, "7", "a", 20);
            Survey.Answer(fid, 6, "8", "b", 30);
            Survey.Answer(fid, 5, "9", "c", 40);
            // DataNum is set to the three answers so that the deletion's effect on it can be
            // checked.
            Site.Sql("UPDATE Form SET DataNum=3 WHERE FID=" + fid + ";");
            string[] ids = Ids(fid);
            // The version is read before the delete so the check can expect exactly one more.
            int version = int.Parse(Site.Sql("SELECT DataVersion FROM Form WHERE FID=" + fid + ";"));

            Survey.AddUser("sj_del", "pw1", 2);
            // "0" comes back for a survey the caller does not own, and no row is removed.
            Assert.AreEqual("0", Browser.SignedIn("sj_del", "pw1").Post("form/deldata.aspx", "FID", fid.ToString(), "XMLData", ids[0]),
                "another user's survey");
            // The non-numeric "x" is skipped, so only the two real ids are deleted and counted.
            Assert.AreEqual("2", b.Post("form/deldata.aspx", "FID", fid.ToString(), "XMLData", ids[0] + ",x," + ids[2]));
            Assert.AreEqual(new[] { ids[1] }, Ids(fid));
            // DataNum drops from 3 to 1, and DataVersion goes up by one for the deletion.
            Assert.AreEqual("1|" + (version + 1), Site.Sql("SELECT DataNum||'|'||DataVersion FROM Form WHERE FID=" + fid + ";"));
        }

        [Test]
        public void RandomSampleIsListedThenDeleted()
        {
            Browser b = Browser.Admin();
            int fid = Survey.Publish(b, Survey.Xml("sj random"));
            for (int i = 0; i < 3; i++) Survey.Answer(fid, 5, "7", "r" + i, 20 + i);
            Assert.AreEqual("<R>OK</R>", b.Post("form/dorandata.aspx", "XMLData", "Add|" + fid + "|2|sample one"));
            string list = b.Get("form/getranData.aspx?fid=" + fid);
            string id = Site.Sql("SELECT ID FROM RanData WHERE FID=" + fid + ";");
            // Attributes are separated by two spaces, IDValue holds the two sampled ids, and the
            // survey's name follows in an F element.
            StringAssert.IsMatch("^<Root><Data><I ID='" + id + "'  CreateDate='[^']+'  Num='2'  IDValue='\\d+,\\d+' >sample one</I></Data><F FN='sj random' /></Root>$", list);

            Assert.AreEqual("<R>OK</R>", b.Post("form/dorandata.aspx", "XMLData", "Del|" + fid + "|" + id));
            Assert.AreEqual("", Site.Sql("SELECT ID FROM RanData WHERE FID=" + fid + ";"));
            // After the delete the Data element is empty, but the survey's name is still written.
            Assert.AreEqual("<Root><Data></Data><F FN='sj random' /></Root>", b.Get("form/getranData.aspx?fid=" + fid));
        }

        [Test]
        public void AnalysisHeadersWriteThePageScriptsForTheSurvey()
        {
            Browser b = Browser.Admin();
            int fid = Survey.Publish(b, Survey.Xml("sj heads"));
            string report = b.Get("form/report.aspx?FID=" + fid + "&f=2");
            // The f parameter comes back as R.DefaultFile, and the survey id as R.fid.
            StringAssert.Contains("<script type=\"text/javascript\" src=\"Js/report.js\"></script><script type=\"text/javascript\"> R.fid=" + fid + ";R.DefaultFile=2;</script>", report);
            StringAssert.Contains("src=\"Js/limit.js\"", report);
            StringAssert.Contains("<script type=\"text/javascript\">$Card.fid=" + fid + ";$Card.DefaultDataIndex=1;$Card.DefaultID=0;</script>",
                b.Get("form/card.aspx?FID=" + fid));
            // Without FID the card page redirects to the error page with code 100.
            b.Get("form/card.aspx");
            Assert.AreEqual(302, b.Status);
            StringAssert.EndsWith("error.aspx?code=100", b.Location);

            string rating = b.Get("form/crating.aspx?fid=" + fid);
            Assert.AreEqual(200, b.Status);
            // The rating page still answers 200 for a survey that is not a test paper, and shows a
            // message instead.
            StringAssert.Contains("问卷没有配置为试卷", rating, "the sample survey is not a test paper");
            StringAssert.DoesNotContain("<script", rating, "ctop writes no script for crating");
        }

        [Test]
        public void ResourceLibrarySavesListsAndDeletesOwnItems()
        {
            int uid = Survey.AddUser("sj_lib", "pw1", 2);
            Browser u = Browser.SignedIn("sj_lib", "pw1");
            // XMLData wraps the item to save, and the page reports how many items it got and how
            // many it saved.
            Assert.AreEqual("提交了:1个题目模板，成功保存了:1个", u.Post("form/doResLib.aspx", "Action", "SaveItemToLib", "Type", "0", "FID", "7",
                "XMLData", "<x><I IID=\"3\" IN=\"Name\"><IH>name?</IH></I></x>"));
            Assert.AreEqual("保存完成", u.Post("form/doResLib.aspx", "Action", "SaveFormCSSToLib", "Type", "3", "FID", "7",
                "ItemCSSName", "blue", "XMLData", "body{color:blue}"));
            // The saved item's ResTitle is taken from the item's IN attribute.
            string lid = Site.Sql("SELECT LID FROM Lib WHERE UID=" + uid + " AND ResType=0 AND ResTitle='Name';");
            // The list escapes the stored XML in ResData. The regex escapes the question mark in
            // "name?".
            StringAssert.IsMatch("^<DataInfo Total=\"1\" PageSize=\"5\" PageNo=\"1\" PageCount=\"1\"><D><LID>" + lid +
                "</LID><ResTitle>Name</ResTitle><ResData>&lt;I IID=\"3\" IN=\"Name\"&gt;&lt;IH&gt;name\\?&lt;/IH&gt;&lt;/I&gt;</ResData></D></DataInfo>$",
                u.Get("form/getreslist.aspx?t=0&s=0&p=1&ps=5&c=1"));
            // A saved style gets its ItemCSSName with "_FormStyle" added as its title.
            StringAssert.Contains("<ResTitle>blue_FormStyle</ResTitle>", u.Get("form/getreslist.aspx?t=3&p=1&ps=5"));

            Assert.AreEqual("题目模板删除完成", u.Post("form/doResLib.aspx", "Action", "DelMyItemLib", "Type", "0", "XMLData", lid));
            Assert.AreEqual("0", Site.Sql("SELECT COUNT(*) FROM Lib WHERE UID=" + uid + " AND ResType=0;"));
            // Deleting from the shared library is refused to a plain user.
            Assert.AreEqual("没有权限", u.Post("form/doResLib.aspx", "Action", "DelShareItemLib", "Type", "0", "XMLData", lid));
            // Without XMLData the delete answers "Not Data".
            Assert.AreEqual("Not Data", u.Post("form/doResLib.aspx", "Action", "DelMyItemLib", "Type", "0"));
        }

        [Test]
        public void AdministratorSharesSurveysIntoTheSharedList()
        {
            Browser b = Browser.Admin();
            int fid = Survey.Save(b, Survey.Xml("sj shared"));
            Survey.AddUser("sj_share", "pw1", 2);
            Assert.AreEqual("没有权限", Browser.SignedIn("sj_share", "pw1").Post("form/doResLib.aspx", "Action", "SetFormShare", "XMLData", fid.ToString()));
            // The non-numeric "x" in the id list is skipped, and the real id is shared.
            Assert.AreEqual("设置问卷共享完成", b.Post("form/doResLib.aspx", "Action", "SetFormShare", "XMLData", fid + ",x"));
            Assert.AreEqual("1", Site.Sql("SELECT IsShare FROM Form WHERE FID=" + fid + ";"));
            StringAssert.Contains("<D><FID>" + fid + "</FID><FormName>sj shared</FormName><UID>1</UID><UserName>admin</UserName></D>",
                b.Get("form/getreslist.aspx?t=1&s=1&p=1&ps=100"));
            Assert.AreEqual("取消问卷共享完成", b.Post("form/doResLib.aspx", "Action", "CancelFormShare", "XMLData", fid.ToString()));
            Assert.AreEqual("0", Site.Sql("SELECT IsShare FROM Form WHERE FID=" + fid + ";"));
        }

        [Test]
        public void OwnSurveyListFiltersByTheQueryCookies()
        {
            int uid = Survey.AddUser("sj_query", "pw1", 2);
            // The two surveys are inserted straight into Form, so no page is involved in making
            // them.
            Site.Sql("INSERT INTO Form(UID,FormName) VALUES(" + uid + ",'q one');INSERT INTO Form(UID,FormName) VALUES(" + uid + ",'q two');");
            Browser u = Browser.SignedIn("sj_query", "pw1");
            Uri site = new Uri(Browser.Url);
            // The own-list filters come from the QueryFN (survey name) and QueryUN (user name)
            // cookies, not from the query string.
            u.Cookies.Add(site, new System.Net.Cookie("QueryFN", "q two"));
            u.Cookies.Add(site, new System.Net.Cookie("QueryUN", "sj_query"));
            // Total is 1, which shows that the count applies the same filters as the rows.
            StringAssert.StartsWith("<DataInfo Total=\"1\" PageSize=\"10\" PageNo=\"1\" PageCount=\"1\"><D><FID>", u.Get("form/getreslist.aspx?t=1&p=1&ps=10"), "the count takes the filters");
            StringAssert.Contains("<FormName>q two</FormName>", u.Get("form/getreslist.aspx?t=1&p=1&ps=10"));
            StringAssert.DoesNotContain("q one", u.Get("form/getreslist.aspx?t=1&p=1&ps=10"));
            // Adding a cookie of the same name replaces the earlier one. With the user filter set
            // to admin, none of this user's surveys match.
            u.Cookies.Add(site, new System.Net.Cookie("QueryUN", "admin"));
            StringAssert.DoesNotContain("<D>", u.Get("form/getreslist.aspx?t=1&p=1&ps=10"));
            Assert.AreEqual("<R>Not Admin</R>", u.Get("form/getreslist.aspx?t=20&p=1&ps=10"), "all users' surveys are for the administrator");
            StringAssert.Contains("<FormName>q one</FormName>", Browser.Admin().Get("form/getreslist.aspx?t=20&p=1&ps=1000"));
        }

        [Test]
        public void UploadedFileIsListedShownAndDeleted()
        {
            Browser b = Browser.Admin();
            // Each file is given as field name/file name followed by its content.
            string r = b.PostMultipart("form/upload.aspx", "SubmitBt", "Upload", "File1/sj note.txt", "hello file", "File2/sj.bat", "echo");
            // The ten-byte file is reported as 0kb. The .bat file is refused by its type, and the
            // absent file check after the write confirms it.
            StringAssert.Contains("sj note.txt上传完成[0kb]<br />sj.bat文件类型被禁用，未被上传<br />", r);
            StringAssert.Contains("<div id=\"Message\">ok</div>", r);
            string file = Site.File("form/ud/u1/clientres/sj note.txt");
            Assert.AreEqual("hello file", File.ReadAllText(file));
            Assert.IsFalse(File.Exists(Site.File("form/ud/u1/clientres/sj.bat")));

            // The file list writes each entry as name@size@.
            StringAssert.Contains("sj note.txt@10@", b.Get("form/dofile.aspx"));
            // Passing f deletes that file, and the reply lists no longer include it.
            StringAssert.DoesNotContain("sj note.txt", b.Get("form/dofile.aspx?f=" + Uri.EscapeDataString("sj note.txt")));
            Assert.IsFalse(File.Exists(file));
            // The file name given in f is HTML-escaped when the page writes it back.
            StringAssert.Contains("<div id=\"f\">&lt;b&gt;sj.txt</div>", b.Get("form/filemanage.aspx?f=%3Cb%3Esj.txt"));
        }

        [Test]
        public void BackupZipHoldsTheDatabaseAndUserFilesAndIsListedAndDeleted()
        {
            Browser b = Browser.Admin();
            int fid = Survey.Publish(b, Survey.Xml("sj backup"));
            string r = b.Get("form/backupdb.aspx?db=true&dir=true");
            // The backup's name carries digits and hyphens, and ends in _DB_DIR when both the
            // database and the user folders are included.
            Match m = Regex.Match(r, "^ok\\|" + Regex.Escape(Browser.Url) + "oqsssystembackfile/(ZENTERENBackup_[-0-9]+_DB_DIR\\.zip)$");
            Assert.IsTrue(m.Success, r);
            string name = m.Groups[1].Value;
            Dictionary<string, byte[]> zip = Unzip(File.ReadAllBytes(Site.File("oqsssystembackfile/" + name)));
            // The database copy must begin with the 15-byte SQLite file header.
            Assert.AreEqual("SQLite format 3", Encoding.ASCII.GetString(zip["DbBak.bak"], 0, 15), "database copy");
            CollectionAssert.Contains(Unzip(zip["UserDataBak.zip"]).Keys, "u1/f" + fid + ".aspx");
            // After zipping, the staging folder holds nothing but its .gitkeep.
            CollectionAssert.AreEquivalent(new[] { ".gitkeep" },
                Directory.GetFileSystemEntries(Site.File("oqsssystembackfile/backup")).Select(Path.GetFileName), "staging files removed");

            string list = b.Get("form/getbackupfilelist.aspx");
            // Each list entry ends with '?' and a 36-character token in GUID form. Only that token
            // lets a later delete request through.
            StringAssert.IsMatch("^" + Regex.Escape(name) + "@\\d+@[^@]+@\\.zip\\?[-0-9a-f]{36}$", list);
            // A made-up token refuses the delete, and a clear-all without any token is refused
            // too.
            Assert.AreEqual("没有权限", b.Get("form/getbackupfilelist.aspx?a=d&f=" + Uri.EscapeDataString(name + "?" + Guid.NewGuid())));
            Assert.AreEqual("没有权限", b.Get("form/getbackupfilelist.aspx?a=delall"));
            Assert.IsTrue(File.Exists(Site.File("oqsssystembackfile/" + name)), "no deletion without the list's token");
            Assert.AreEqual("删除了1个文件", b.Get("form/getbackupfilelist.aspx?a=d&f=" + Uri.EscapeDataString(name + "?" + list.Split('?')[1])));
            Assert.IsFalse(File.Exists(Site.File("oqsssystembackfile/" + name)));

            // A database-only backup leaves exactly one file in the folder.
            b.Get("form/backupdb.aspx?db=true&dir=false");
            Assert.AreEqual(1, Directory.GetFiles(Site.File("oqsssystembackfile")).Length);
            // Each call reads a fresh token from the list before asking to clear everything.
            Func<string> delAll = () => b.Get("form/getbackupfilelist.aspx?a=delall&f=" + Uri.EscapeDataString("?" + b.Get("form/getbackupfilelist.aspx").Split('?')[1]));
            Assert.AreEqual("清除完成", delAll());
            Assert.AreEqual(0, Directory.GetFiles(Site.File("oqsssystembackfile")).Length);
            Assert.AreEqual("清除完成", delAll(), "nothing left to delete");
        }

        [Test]
        public void UpdateAddsFingerToPublishedTablesThatLackIt()
        {
            Browser b = Browser.Admin();
            int fid = Survey.Publish(b, Survey.Xml("sj update"));
            // Rebuilds the answer table without its Finger column, so the upgrade has something to
            // add.
            Site.Sql("DROP TABLE Z" + fid + ";CREATE TABLE Z" + fid + "(ID INTEGER PRIMARY KEY AUTOINCREMENT,IP TEXT,F1 TEXT);");
            Browser anon = new Browser();
            // An anonymous visitor is redirected away instead of running the upgrade.
            anon.Get("form/update.aspx");
            Assert.AreEqual(302, anon.Status);
            Survey.AddUser("sj_update", "pw1", 2);
            Assert.AreEqual("<R>Not Admin</R>", Browser.SignedIn("sj_update", "pw1").Get("form/update.aspx"));
            StringAssert.DoesNotContain("Finger", Site.Sql("PRAGMA table_info(Z" + fid + ");"), "only the administrator upgrades");
            // The reply counts the tables that were changed: one here.
            Assert.AreEqual("完成,更新了1个表。", b.Get("form/update.aspx"));
            StringAssert.Contains("|Finger|varchar(40)|", Site.Sql("PRAGMA table_info(Z" + fid + ");"));
            Assert.AreEqual("完成,更新了0个表。", b.Get("form/update.aspx"), "tables made by createSQL already have Finger");
        }

        [Test]
        public void EncodeAndTagCheckPagesAnswer()
        {
            Browser b = new Browser();
            // %25 decodes to %, leaving %D6%D0 as the value. The page reports those bytes as 214
            // and 208, then the character's code point 20013, then the character.
            Assert.AreEqual("214:208:20013<BR>中", b.Get("form/encode.aspx?cn=%25D6%25D0"), "GB2312 escapes inside the value");
            StringAssert.StartsWith("True", b.Get("form/checkhtmltag.aspx"));
        }

        [Test]
        public void SignInOnlyPagesRefuseVisitorsAndServeUsers()
        {
            Browser visitor = new Browser(), admin = Browser.Admin();
            // Each page redirects an anonymous visitor to the sign-in page, and serves the
            // administrator with status 200.
            foreach (string page in new[] { "fe.aspx", "see.aspx", "reslib.aspx", "report.aspx?FID=1", "card.aspx?FID=1" })
            {
                visitor.Get("form/" + page);
                Assert.AreEqual(302, visitor.Status, page);
                StringAssert.EndsWith("user/default.aspx", visitor.Location, page);
                admin.Get("form/" + page);
                Assert.AreEqual(200, admin.Status, page);
            }
            // fe.aspx writes 1 into its script for the administrator.
            StringAssert.Contains("<script type=\"text/javascript\">1</script>", admin.Get("form/fe.aspx"));
        }
    }
}
