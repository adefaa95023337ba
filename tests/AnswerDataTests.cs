/*
 * Runs AnswerData's answer list, single answer, paging SQL, field list and spreadsheet export
 * in-process through InProcess.Call, and checks the XML or workbook each returns. All of it rests
 * on one survey that the fixture setup publishes and answers once. The static methods List,
 * Single, Paged, Fields, Export and ShowData are the entry points that InProcess.Call invokes by
 * name, together with a page path and query string. The Call* wrappers add this fixture's form ID,
 * and Load and Texts read the results with XPath. The last test requests the same pages over HTTP,
 * where LicenceService.Check returns null for every key, and expects each page's refusal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using NUnit.Framework;
using ZENTERENUnits;

namespace ZENTERENTests
{
    /// <summary>
    /// AnswerData's answer list, single answer and export, in-process behind the licence check, over one published
    /// survey of admin (UID 1) with three answers (IDs 1..3, the second by a member); and the data pages over HTTP,
    /// where the licence refuses.
    /// </summary>
    [TestFixture]
    public class AnswerDataTests
    {
        /// <summary>
        /// A condition string that the assertions show selects answers 1 and 3, the two answered
        /// with option 5; the list, paging and single-answer tests all use it.
        /// </summary>
        const string Males = "0*1|4|5|0";
        /// <summary>
        /// Both are set once in setup and read by every test, so no test may change the rows they
        /// point to.
        /// </summary>
        int fid, mid;

        /// <summary>
        /// Runs once before all tests. The answers get IDs 1, 2 and 3 in the order of the
        /// Survey.Answer calls, and every ID in the assertions depends on that order.
        /// </summary>
        [TestFixtureSetUp]
        public void PublishAndAnswer()
        {
            Browser b = Browser.Admin();
            fid = Survey.Publish(b, Survey.Xml("Answer data"));
            // Gives options 5 to 9 their codes. With code=true the export shows these codes, such
            // as F, P and PL, in place of the option texts.
            StringAssert.Contains("OK", b.Post("form/SavePageFunction.aspx", "FID", fid.ToString(), "Function", "OptionCode", "XMLData", "5|M,6|F,7|A,8|P,9|PL"));
            Site.Sql("INSERT INTO GUTable(GUUserName,Status) VALUES('ad_member',1);");
            // The member is inserted straight into GUTable; its MID is read back as text and
            // parsed.
            mid = int.Parse(Site.Sql("SELECT MID FROM GUTable WHERE GUUserName='ad_member';"));
            // The assertions show these arguments landing in F1 (single choice), F2 (checked
            // options), F3 (name) and F4 (age). The second answer's ampersand and angle brackets
            // test escaping in XML and in the export.
            Survey.Answer(fid, 5, "7,9", "Ann", 30);
            Survey.Answer(fid, 6, "8", "Bob & <Co>", 40);
            Survey.Answer(fid, 5, "9", "Cy", 50);
            // Ties answer 2 to the member and gives it fingerprint fp2; the member list, member
            // condition and fingerprint lookup all rely on this row alone.
            Site.Sql("UPDATE Z" + fid + " SET GUID=" + mid + ",Finger='fp2' WHERE ID=2;");
        }

        public static string List(int fid, int size, int page, bool member, string cond)
        {
            return new AnswerData(fid, 1).getAnswerDataList(size, page, true, member, cond);
        }

        /// <summary>
        /// getSingleData takes its arguments in a different order from this method's parameters:
        /// finger comes before count.
        /// </summary>
        public static string Single(int fid, string cond, int index, int id, bool count, string finger)
        {
            return new AnswerData(fid, 1).getSingleData(cond, index, id, finger, count);
        }

        /// <summary>The IDs that getSQL's paging query reads with part [part] of analyzeCondition(cond, getData).</summary>
        public static string Paged(int fid, bool member, bool getData, int part, string cond)
        {
            // getSQL gets an empty field array and the part-th element of analyzeCondition's
            // result.
            string sql = new AnswerData(fid, 1).getSQL(member, new string[0], AnswerData.analyzeCondition(cond, getData)[part]);
            List<string> ids = new List<string>();
            // The two placeholders must be filled before the SQL can run. A value of 10 covers all
            // three answers, and the IDs are joined in the order the query returns them.
            foreach (DataRow r in SqlHelper.Query(sql.Replace("<$TopNum$>", "10").Replace("<$GetNum$>", "10")).Tables[0].Rows) ids.Add(r["ID"].ToString());
            return string.Join(",", ids.ToArray());
        }

        public static string Fields(int fid, string items)
        {
            XmlDocument d = Load("<F><P>" + items + "</P></F>");
            return new AnswerData(fid, 1).getField(d.DocumentElement.ChildNodes);
        }

        public static string Export(int fid, bool code, int max)
        {
            // Only the code flag and max vary between tests; the remaining arguments stay fixed,
            // with 500 rows per page and page 1.
            return new AnswerData(fid, 1).exportData(500, 1, true, true, "", code, false, "", max);
        }

        public static string ShowData(int fid, int index)
        {
            // Renders the answer at position index, with count on, the same way showdata.aspx
            // does.
            return new Form_showdata().createSingleDataHTML(new AnswerData(fid, 1).getSingleData("", index, 0, "", true));
        }

        static XmlDocument Load(string xml)
        {
            XmlDocument d = new XmlDocument();
            d.LoadXml(xml);
            return d;
        }

        /// <summary>The texts of the nodes at path, joined with ','.</summary>
        static string Texts(XmlNode n, string path)
        {
            List<string> l = new List<string>();
            // When nothing matches the path, the result is the empty string, which several
            // assertions expect for an empty DataList.
            foreach (XmlNode x in n.SelectNodes(path)) l.Add(x.InnerText);
            return string.Join(",", l.ToArray());
        }

        string CallList(int size, int page, bool member, string cond)
        {
            // InProcess.Call takes the page path, the query string, the type and method name, and
            // then the method's arguments in order.
            return InProcess.Call("form/getanswerdata.aspx", "fid=" + fid, typeof(AnswerDataTests), "List", fid, size, page, member, cond);
        }

        string CallSingle(string cond, int index, int id, bool count, string finger = "")
        {
            return InProcess.Call("form/getsingledata.aspx", "FID=" + fid, typeof(AnswerDataTests), "Single", fid, cond, index, id, count, finger);
        }

        string CallPaged(bool member, bool getData, int part, string cond)
        {
            return InProcess.Call("form/getanswerdata.aspx", "fid=" + fid, typeof(AnswerDataTests), "Paged", fid, member, getData, part, cond);
        }

        [Test]
        public void AnswerListPagesFromTheNewestWithItemsMembersAndCondition()
        {
            // Three answers at page size 2 make two pages. Page 1 holds the two newest answers, 2
            // and 3, listed in ascending ID order.
            XmlElement root = Load(CallList(2, 1, false, "")).DocumentElement;
            Assert.AreEqual("3", root.GetAttribute("RecordCount"));
            Assert.AreEqual("2", root.GetAttribute("PageSize"));
            Assert.AreEqual(Site.Sql("SELECT DataVersion FROM Form WHERE FID=" + fid + ";"), root.GetAttribute("DataVersion"));
            Assert.AreEqual("Gender,Fruits,Name,Age", Texts(root, "ItemList/F/P/I/@IN"));
            Assert.AreEqual("2,3", Texts(root, "DataList/D/ID"));
            // Selects F1 to F4 of answer 2 and leaves out Finger. InnerText gives the markup
            // characters back as plain text.
            Assert.AreEqual("6,8,Bob & <Co>,40", Texts(root, "DataList/D[1]/*[starts-with(name(),'F') and name()!='Finger']"));
            // Page 2 holds only answer 1. Page 3 is past the end and returns an empty DataList
            // rather than an error.
            Assert.AreEqual("1", Texts(Load(CallList(2, 2, false, "")), "Root/DataList/D/ID"));
            Assert.AreEqual("", Texts(Load(CallList(2, 3, false, "")), "Root/DataList/D/ID"));

            root = Load(CallList(10, 1, true, "")).DocumentElement;
            // With member on, answers come newest first, 3, 2 and 1. Only answer 2 has a user
            // name, which gives an empty name, then the member's name, then another empty name.
            Assert.AreEqual(",ad_member,", Texts(root, "DataList/D/GUUserName"));
            Assert.AreEqual(mid.ToString(), Texts(root, "DataList/D[ID=2]/GGUID"));

            // A condition counts only the rows it matches, so RecordCount drops from 3 to 2.
            root = Load(CallList(10, 1, false, Males)).DocumentElement;
            Assert.AreEqual("2", root.GetAttribute("RecordCount"));
            Assert.AreEqual("1,3", Texts(root, "DataList/D/ID"));
            root = Load(CallList(10, 1, true, "0*GUUserName|0|ad_member|0")).DocumentElement;
            Assert.AreEqual("1", root.GetAttribute("RecordCount"));
            Assert.AreEqual("Bob & <Co>", Texts(root, "DataList/D/F3"));

            // The paging queries run with either part of a condition, on a plain or a member form.
            const string Member = "0*GUUserName|0|ad_member|0";
            // The paging query gives the same IDs as the list, whether the condition is on an
            // answer field or on the member's user name.
            Assert.AreEqual("1,3", CallPaged(false, false, 0, Males));
            Assert.AreEqual("2", CallPaged(true, false, 0, Member));
            Assert.AreEqual("2", CallPaged(true, true, 1, Member));

            // The field list of the items, an IT 27 item's field followed by its input fields.
            Assert.AreEqual("F1,F5,F5_Input_6,F5_Input_7,F3,", InProcess.Call("form/getanswerdata.aspx", "", typeof(AnswerDataTests), "Fields", fid,
                "<I IID=\"1\" IT=\"4\"/><I IID=\"5\" IT=\"27\"><OG><O OID=\"6\"/><O OID=\"7\"/></OG></I><I IID=\"3\" IT=\"1\"/>"));
        }

        [Test]
        public void SingleAnswerByPositionOrIdWithCountAndCondition()
        {
            // Position 1 with ID 0 picks the newest answer, 3. RecordCount appears only when count
            // is true.
            XmlElement root = Load(CallSingle("", 1, 0, true)).DocumentElement;
            Assert.AreEqual("3", root.GetAttribute("RecordCount"));
            // The item list carries option texts from the survey XML, while the answer fields hold
            // only option IDs.
            Assert.AreEqual("Male,Female,Apple,Pear,Plum", Texts(root, "ItemList/F/P/I/OG/O"));
            Assert.AreEqual("3", Texts(root, "DataList/D/ID"));
            Assert.AreEqual("Cy", Texts(root, "DataList/D/F3"));
            Assert.AreEqual("2", Texts(Load(CallSingle("", 2, 0, true)), "Root/DataList/D/ID"));

            // A nonzero ID picks that answer whatever the position is. An ID with no answer, such
            // as 99, gives an empty DataList.
            root = Load(CallSingle("", 1, 1, false)).DocumentElement;
            Assert.IsFalse(root.HasAttribute("RecordCount"));
            Assert.AreEqual("1|7,9|Ann", Texts(root, "DataList/D/ID") + "|" + Texts(root, "DataList/D/F2") + "|" + Texts(root, "DataList/D/F3"));
            Assert.AreEqual("", Texts(Load(CallSingle("", 1, 99, false)), "Root/DataList/D/ID"));

            // With both position and ID at 0, the fingerprint alone finds answer 2.
            Assert.AreEqual("2", Texts(Load(CallSingle("", 0, 0, false, "fp2")), "Root/DataList/D/ID"), "by fingerprint");

            // Under the condition only answers 3 and 1 remain, so position 2 is answer 1.
            root = Load(CallSingle(Males, 2, 0, true)).DocumentElement;
            Assert.AreEqual("2", root.GetAttribute("RecordCount"));
            Assert.AreEqual("1", Texts(root, "DataList/D/ID"));

            // showdata.aspx renders the single answer with the option texts.
            string html = InProcess.Call("form/showdata.aspx", "", typeof(AnswerDataTests), "ShowData", fid, 3);
            // Position 3 is answer 1, so option 5 shows as its text, and checked options 7 and 9
            // show as Apple and Plum, each followed by a line break.
            StringAssert.Contains("<tr><td>Gender</td><td>Male</td></tr>", html);
            StringAssert.Contains("<tr><td>Fruits</td><td>Apple<br />Plum<br /></td></tr>", html);
            StringAssert.Contains("<tr><td>Name</td><td>Ann</td></tr><tr><td>Age</td><td>30</td></tr>", html);
        }

        /// <summary>Each worksheet row of the export (header rows included) as its cell texts joined with '|'.</summary>
        static List<string> Rows(string workbook)
        {
            XmlDocument d = Load(workbook);
            XmlNamespaceManager ns = new XmlNamespaceManager(d.NameTable);
            // The workbook's elements are in the SpreadsheetML namespace, so XPath needs a prefix
            // bound to it. Only the first worksheet is read.
            ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            List<string> rows = new List<string>();
            foreach (XmlNode r in d.SelectNodes("ss:Workbook/ss:Worksheet[1]/ss:Table/ss:Row", ns))
            {
                List<string> cells = new List<string>();
                // An empty cell adds an empty string, so the gaps stay visible as adjacent pipes.
                foreach (XmlNode c in r.SelectNodes("ss:Cell", ns)) cells.Add(c.InnerText);
                rows.Add(string.Join("|", cells.ToArray()));
            }
            return rows;
        }

        [Test]
        public void ExportHoldsTheAnswersWithOptionTextOrOptionCode()
        {
            List<string> rows = Rows(InProcess.Call("form/exportdata.aspx", "fid=" + fid, typeof(AnswerDataTests), "Export", fid, false, 10000));
            // Two header rows plus three answers make five rows.
            Assert.AreEqual(5, rows.Count);
            StringAssert.StartsWith("ID|答卷会员ID|IP|提交时间|得分|回答用时|Gender|Fruits|Name|Age|会员ID", rows[0]);
            // The second header row holds one cell for each option of the multiple-choice item.
            Assert.AreEqual("Apple|Pear|Plum", rows[1]);
            // Each option gets its own cell, filled only when chosen: options 7 and 9 give Apple,
            // an empty cell, then Plum. A plain answer leaves its three member cells empty.
            Assert.AreEqual("1|0|127.0.0.1|12/13/2026 10:00:00|0|0|Male|Apple||Plum|Ann|30|||", rows[2]);
            Assert.AreEqual("2|" + mid + "|127.0.0.1|12/13/2026 10:00:00|0|0|Female||Pear||Bob & <Co>|40|" + mid + "|ad_member|1", rows[3]);

            rows = Rows(InProcess.Call("form/exportdata.aspx", "fid=" + fid, typeof(AnswerDataTests), "Export", fid, true, 2));
            // With max 2, only answers 2 and 3 are exported, giving 4 rows.
            Assert.AreEqual(4, rows.Count);
            StringAssert.StartsWith("2|" + mid + "|127.0.0.1|12/13/2026 10:00:00|0|0|F||P||Bob & <Co>|40|", rows[2]);
            StringAssert.StartsWith("3|0|127.0.0.1|12/13/2026 10:00:00|0|0|M|||PL|Cy|50|", rows[3]);
        }

        [Test]
        public void ExportKeepsRankingAndGridCellsUnderTheirHeads()
        {
            // An unanswered ranking item (IT 12, two options) takes its 2x2 cells before the member cells.
            Browser b = Browser.Admin();
            // Adds a ranking item with options 11 and 12 to the survey XML before publishing it.
            int rank = Survey.Publish(b, Survey.Xml("Rank").Replace("OID=\"9\" PageNum", "OID=\"12\" PageNum").Replace("</P>",
                "<I IID=\"10\" IT=\"12\" IN=\"Rank\" PageNo=\"1\" DF=\"\" OS=\"11,12\" SI=\"\" SO=\"\" BT=\"\"><IH></IH><IC></IC><IS></IS>" +
                "<OG><O OID=\"11\">X</O><O OID=\"12\">Y</O></OG><SIG></SIG><SOG></SOG></I></P>"));
            Survey.Answer(rank, 5, "7", "Di", 20);
            List<string> rows = Rows(InProcess.Call("form/exportdata.aspx", "fid=" + rank, typeof(AnswerDataTests), "Export", rank, false, 10000));
            // With the ranking item the export has three header rows, so the answer moves to the
            // fourth row.
            Assert.AreEqual("X|Y", rows[1]);
            // After the age come seven empty cells: four for the unanswered ranking item, then
            // three for the member.
            Assert.AreEqual("1|0|127.0.0.1|12/13/2026 10:00:00|0|0|Male|Apple|||Di|20|||||||", rows[3]);

            // A grid item (IT 20, published with the licence) has its sub items on the second header row, its options on the third.
            int grid = Survey.Publish(b, Survey.Xml("Grid"));
            // Edits the published form file directly, sets the root's OID attribute and appends a
            // grid item, then saves it so the export reads the changed file.
            string path = Site.File("form/ud/u1/f" + grid + ".cs");
            XmlDocument f = new XmlDocument();
            f.Load(path);
            f.DocumentElement.SetAttribute("OID", "14");
            f.SelectSingleNode("F/P").InnerXml += "<I IID=\"10\" IT=\"20\" IN=\"Grid\" PageNo=\"1\" DF=\"\" OS=\"11,12\" SI=\"13,14\" SO=\"\" BT=\"\">" +
                "<OG><O OID=\"11\">Good</O><O OID=\"12\">Bad</O></OG><SIG><S SIID=\"13\">Tea</S><S SIID=\"14\">Milk</S></SIG><SOG></SOG></I>";
            f.Save(path);
            rows = Rows(InProcess.Call("form/exportdata.aspx", "fid=" + grid, typeof(AnswerDataTests), "Export", grid, false, 10000));
            Assert.AreEqual("Tea|Milk", rows[1]);
            // The third header row holds the fruit options first. Each grid sub item then gets
            // Good, Bad and one more cell.
            Assert.AreEqual("Apple|Pear|Plum|Good|Bad|输入项|Good|Bad|输入项", rows[2]);
        }

        [Test]
        public void DataPagesAnswerTheirRefusalWhileTheLicenceRefuses()
        {
            Browser b = Browser.Admin();
            // Served over HTTP, the licence check refuses, so each data page answers with the same
            // XML refusal.
            Assert.AreEqual("<R>Not Data</R>", b.Get("form/getanswerdata.aspx?fid=" + fid + "&p=1&ps=20&i=1"));
            StringAssert.StartsWith("text/xml", b.ContentType);
            Assert.AreEqual("<R>Not Data</R>", b.Get("form/getsingledata.aspx?FID=" + fid + "&i=1&r=1&l=1"));
            // This page gives the same answer to a visitor who is not signed in.
            Assert.AreEqual("<R>Not Data</R>", new Browser().Get("form/getSingleData_CStat.aspx?fid=" + fid + "&i=1&r=1"));
            b.Get("form/exportdata.aspx?fid=" + fid);
            // The export page redirects to the error page with code 101 instead of sending a
            // workbook.
            Assert.AreEqual(302, b.Status);
            StringAssert.EndsWith("error.aspx?code=101", b.Location);
        }
    }
}
