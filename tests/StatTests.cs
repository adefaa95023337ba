using System.IO;
using System.Reflection;
using System.Xml;
using NUnit.Framework;
using ZENTERENUnits;

namespace ZENTERENTests
{
    /// <summary>
    /// FormStatistics (counts, filters, cache, rating) and IntersectAna in-process behind the licence check, over one
    /// published survey of admin (UID 1) with four answers (IDs 1..4, the fourth unanswered); the pages over HTTP,
    /// where the licence refuses.
    /// </summary>
    [TestFixture]
    public class StatTests
    {
        int fid;

        [TestFixtureSetUp]
        public void PublishAndAnswer()
        {
            // Part 10 makes the survey a test paper and part 21 opens data, report, item statistics and rating.
            string[] sw = Survey.Switches.Split('|');
            sw[10] = "1";
            sw[21] = "1111111";
            fid = Survey.Publish(Browser.Admin(), Survey.Xml("Stat", string.Join("|", sw), ""));
            Survey.Answer(fid, 5, "7,9", "Ann", 30);
            Survey.Answer(fid, 6, "8", "Bob", 40);
            Survey.Answer(fid, 5, "9", "Cy", 50);
            Site.Sql("INSERT INTO Z" + fid + "(IP,GUID,SUBMITTIME,Point) VALUES('127.0.0.1',0,'12/13/2026 10:00:00',0);" +
                "UPDATE Form SET DataVersion=DataVersion+1,DataNum=4 WHERE FID=" + fid + ";");
        }

        /// <summary>Runs one FormStatistics/IntersectAna call of the survey in-process and returns its XML.</summary>
        public static string Run(int fid, string what, string arg)
        {
            switch (what)
            {
                case "stat": return new FormStatistics(fid, 1, 0, true).getStat().OuterXml;
                case "filter": return new FormStatistics(fid, 1, 0, true).getStat_Filter(arg).OuterXml;
                case "md5": return new FormStatistics(fid, 1, 0, true).getStat_Filter_MD5(arg).OuterXml;
                case "rating": return new FormStatistics(fid, 1, 0, true).getRatingResult(int.Parse(arg));
                // The pages' own createResult on a rating result.
                case "getrating": return ((XmlDocument)Page(new Form_getRating(), arg)).OuterXml;
                case "crating": return (string)Page(new Form_CRating(), arg, "Stat & Co");
                default: return new IntersectAna(fid, 1, 1, int.Parse(arg)).getIntersectAna(1, int.Parse(arg));
            }
        }

        static object Page(System.Web.UI.Page page, params object[] args)
        {
            return page.GetType().GetMethod("createResult", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, args);
        }

        XmlElement Call(string page, string what, string arg)
        {
            XmlDocument d = new XmlDocument();
            d.LoadXml(Text(page, what, arg));
            return d.DocumentElement;
        }

        string Text(string page, string what, string arg)
        {
            return InProcess.Call(page, "fid=" + fid, typeof(StatTests), "Run", fid, what, arg);
        }

        /// <summary>The count N of each option of item iid, as OID=N joined with ','.</summary>
        internal static string Options(XmlElement root, int iid)
        {
            string s = "";
            foreach (XmlElement o in root.SelectNodes("I[@IID='" + iid + "']/OG/O"))
                s += (s == "" ? "" : ",") + o.GetAttribute("OID") + "=" + o.GetAttribute("N");
            return s;
        }

        static string Numbers(XmlElement root)
        {
            XmlElement i = (XmlElement)root.SelectSingleNode("I[@IID='4']");
            return string.Join(",", new string[] { i.GetAttribute("Sum"), i.GetAttribute("Avg"), i.GetAttribute("Max"),
                i.GetAttribute("Min"), i.GetAttribute("Var"), i.GetAttribute("STDEV") });
        }

        string Version()
        {
            return Site.Sql("SELECT DataVersion FROM Form WHERE FID=" + fid + ";");
        }

        [Test]
        public void StatCountsOptionsAndNumbersKeepsThemAndCountsAgainAfterADelete()
        {
            XmlElement root = Call("form/getstat.aspx", "stat", "");
            Assert.AreEqual("Stat|admin|4|" + Version(), root.GetAttribute("FN") + "|" + root.GetAttribute("Author") + "|" +
                root.GetAttribute("DataNum") + "|" + root.GetAttribute("DataVersion"));
            Assert.AreEqual("5=2,6=1,=1", Options(root, 1));
            Assert.AreEqual("7=1,8=1,9=2,=1", Options(root, 2));
            Assert.AreEqual("120,40,50,30,100,10", Numbers(root));
            string file = Site.File("form/ud/u1/stat" + fid + ".cs");
            StringAssert.EndsWith(root.OuterXml, File.ReadAllText(file).Trim());

            // A row added without a new DataVersion is not seen: the kept counts answer.
            Survey.Answer(fid, 6, "7", "Dee", 60);
            string id = Site.Sql("SELECT MAX(ID) FROM Z" + fid + ";");
            Assert.AreEqual("5=2,6=1,=1", Options(Call("form/getstat.aspx", "stat", ""), 1));

            // Deleting answer 1 through deldata.aspx lowers DataNum and bumps DataVersion, so all rows are counted again.
            string version = Version();
            Assert.AreEqual("1", Browser.Admin().Post("form/deldata.aspx", "FID", fid.ToString(), "XMLData", "1"));
            Assert.AreEqual("3|" + (int.Parse(version) + 1), Site.Sql("SELECT DataNum||'|'||DataVersion FROM Form WHERE FID=" + fid + ";"));
            root = Call("form/getstat.aspx", "stat", "");
            Assert.AreEqual("4|" + Version(), root.GetAttribute("DataNum") + "|" + root.GetAttribute("DataVersion"));
            Assert.AreEqual("5=1,6=2,=1", Options(root, 1));
            Assert.AreEqual("7=1,8=1,9=1,=1", Options(root, 2));
            Assert.AreEqual("150,50,60,40,100,10", Numbers(root));

            // Put answer 1 back and remove the added one, for the other tests.
            Site.Sql("DELETE FROM Z" + fid + " WHERE ID=" + id + ";" +
                "INSERT INTO Z" + fid + "(ID,IP,GUID,SUBMITTIME,Point,F1,F2,F3,F4) VALUES(1,'127.0.0.1',0,'12/13/2026 10:00:00',0,5,'7,9','Ann',30);" +
                "UPDATE Form SET DataVersion=DataVersion+1,DataNum=4 WHERE FID=" + fid + ";");
        }

        [Test]
        public void ConditionAndSavedFilterNarrowTheCounts()
        {
            XmlElement root = Call("form/getstat.aspx", "filter", "0*1|4|5|0");
            Assert.AreEqual("2", root.GetAttribute("DataNum"));
            Assert.AreEqual("5=2,6=0,=0", Options(root, 1));
            Assert.AreEqual("7=1,8=0,9=2,=0", Options(root, 2));
            Assert.AreEqual("80,40,50,30,200,14.142135623731", Numbers(root));
            Assert.AreEqual("4", Call("form/getstat.aspx", "filter", "").GetAttribute("DataNum"));

            // A filter saved into the published file is found by its MD5 and its counts kept in stat{FID}_0.cs.
            string md5 = Survey.MD5("women");
            Assert.AreEqual("<R>OK</R>", Browser.Admin().Post("form/SavePageFunction.aspx", "FID", fid.ToString(), "Function", "FilterList",
                "XMLData", "<Filter MD5=\"" + md5 + "\">0*1|4|6|0</Filter>"));
            root = Call("form/getstat.aspx", "md5", md5);
            Assert.AreEqual("1", root.GetAttribute("DataNum"));
            Assert.AreEqual("7=0,8=1,9=0,=0", Options(root, 2));
            Assert.AreEqual("40,40,40,40,,", Numbers(root));
            StringAssert.Contains(md5, File.ReadAllText(Site.File("form/ud/u1/stat" + fid + "_0.cs")));
            Assert.AreEqual("", Text("form/getstat.aspx", "md5", Survey.MD5("none")));
        }

        [Test]
        public void AnswersWithDifferentPointsGetDifferentRatingTexts()
        {
            string path = Site.File("form/ud/u1/f" + fid + ".cs");
            XmlDocument f = new XmlDocument();
            f.Load(path);
            f.SelectSingleNode("F/Expand/Rating").InnerXml = "<H><![CDATA[Your result]]></H><E><![CDATA[Grade [$Result1$] at [$Point1$]]]></E>" +
                "<Part Name=\"Grade\"><L Min=\"0\" Max=\"59\">Fail</L><L Min=\"60\" Max=\"100\">Pass</L></Part>";
            f.Save(path);
            Site.Sql("UPDATE Z" + fid + " SET Point=75 WHERE ID=1; UPDATE Z" + fid + " SET Point=40 WHERE ID=2;");

            string pass = Text("form/getrating.aspx", "rating", "1");
            Assert.AreEqual("<R><H><![CDATA[Your result]]></H><E><![CDATA[Grade [$Result1$] at [$Point1$]]]></E><Part Name=\"Grade\" Point=\"75\">Pass</Part></R>", pass);
            StringAssert.Contains("<Part Name=\"Grade\" Point=\"40\">Fail</Part>", Text("form/getrating.aspx", "rating", "2"));

            StringAssert.Contains("<E><![CDATA[Grade Pass at 75]]></E>", Text("form/getrating.aspx", "getrating", pass));
            string html = Text("form/crating.aspx", "crating", pass);
            StringAssert.Contains("Your result", html);
            StringAssert.Contains("<legend style='font-weight:bold'>Grade</legend><div style='margin:5px' class='PointView'>得分:75</div>", html);
            StringAssert.Contains("class='BottomView'>Grade Pass at 75</div>", html);
            // The survey and part names are shown as text.
            StringAssert.Contains("class='TitleView'>Stat &amp; Co<br />", html);
            html = Text("form/crating.aspx", "crating", pass.Replace("Name=\"Grade\"", "Name=\"Score &lt;60\""));
            StringAssert.Contains("<legend style='font-weight:bold'>Score &lt;60</legend>", html);
        }

        [Test]
        public void CrossAnalysisCountsAnswersByRowAndColumnOption()
        {
            // An option text with markup characters.
            string path = Site.File("form/ud/u1/f" + fid + ".cs"), saved = File.ReadAllText(path);
            XmlDocument f = new XmlDocument();
            f.Load(path);
            f.SelectSingleNode("F/P/I[@IID='1']/OG/O[@OID='6']").InnerText = "Female & 'other' <x>";
            f.Save(path);

            XmlElement i = Call("form/getintersect.aspx", "intersect", "2");
            Assert.AreEqual("1_2|Gender|Fruits", i.GetAttribute("ID") + "|" + i.GetAttribute("INRow") + "|" + i.GetAttribute("INCol"));
            string s = "";
            foreach (XmlElement c in i.SelectNodes("Row/Col"))
                s += ((XmlElement)c.ParentNode).GetAttribute("OID") + ":" + c.GetAttribute("OID") + "=" + c.GetAttribute("Num") + " ";
            Assert.AreEqual("5:7=1 5:8=0 5:9=2 6:7=0 6:8=1 6:9=0 ", s);
            Assert.AreEqual("Female & 'other' <x>", ((XmlElement)i.SelectSingleNode("Row[@OID='6']")).GetAttribute("Name"));

            // A second cross analysis is kept beside the first in the cache file.
            Assert.AreEqual("1_4", Call("form/getintersect.aspx", "intersect", "4").GetAttribute("ID"));
            XmlDocument cache = new XmlDocument();
            cache.Load(Site.File("form/ud/u1/intersect_" + fid + ".cs"));
            Assert.AreEqual(2, cache.SelectNodes("F/I[@ID='1_2' or @ID='1_4']").Count);
            File.WriteAllText(path, saved);
        }

        [Test]
        public void StatPagesAnswerTheirRefusalWhileTheLicenceRefuses()
        {
            Browser b = Browser.Admin();
            Assert.AreEqual("<R>Not Stat</R>", b.Get("form/getstat.aspx?t=itemstat&fid=" + fid));
            Assert.AreEqual("<R>Not Stat</R>", b.Get("form/getstat.aspx?t=report&fid=" + fid + "&q=1"));
            Assert.AreEqual("<R>Not Stat</R>", new Browser().Get("form/cstat.aspx?t=itemstat&fid=" + fid));
            Assert.AreEqual("<R>Not Stat</R>", b.Get("form/getrating.aspx?fid=" + fid + "&id=1"));
            Assert.AreEqual("<R>Not Stat</R>", new Browser().Get("form/crating.aspx?fid=" + fid + "&id=1"));
            Assert.AreEqual("Not Soft", b.Get("form/getintersect.aspx?FID=" + fid + "&Row=1&Column=2"));
            StringAssert.StartsWith("text/xml", b.ContentType);
        }
    }
}
