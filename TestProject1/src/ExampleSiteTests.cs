/*
 * Runs the example site as a separate bash process on port 8180, once for the whole class, and
 * ends it with SIGTERM afterwards. Get and Post share one HttpClient. Post rebuilds a postback
 * from a page that Get fetched first: it copies the page's hidden inputs and sets the other fields
 * by the endings of their generated names. Titles reduces a response to the semicolon-joined
 * titles that the assertions compare. AssertSearches runs the same searches on the list-view page
 * and on the XSLT-view page, and two further tests check the tool panes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace TestProject1 {
	// Starts the example site (example/run) and uses its pages as a browser does: requests them, fills
	// in the form and posts it back.
	[TestClass]
	public class ExampleSiteTests {
		const string Port = "8180";
		static readonly HttpClient client = new HttpClient();
		static Process site;

		[ClassInitialize]
		public static void StartSite(TestContext context) {
			// Walks up from the test output folder, one directory at a time, until it reaches the
			// folder that holds example/run.
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "example/run"))) root = Path.GetDirectoryName(root);
			// UseShellExecute must be false, or Process.Start rejects the EnvironmentVariables set
			// on the next line.
			ProcessStartInfo start = new ProcessStartInfo("bash", "example/run --no-build") { WorkingDirectory = root, UseShellExecute = false };
			start.EnvironmentVariables["PORT"] = Port;
			site = Process.Start(start);
			// The first request compiles the pages.
			for (int i = 0; ; i++) {
				// The filter lets failures 0 to 119 sleep a second and retry. Failure 120 is
				// rethrown, so the class fails after about two minutes. A non-success status
				// counts as a failure, because GetStringAsync throws on it.
				try { Get("AllItems.aspx"); break; } catch (Exception) when (i < 120) { Thread.Sleep(1000); }
			}
		}

		[ClassCleanup]
		public static void StopSite() {
			// kill sends SIGTERM to the bash process, and the next line waits until that process
			// has exited.
			Process.Start("kill", "-TERM " + site.Id).WaitForExit();
			site.WaitForExit();
		}

		static string Get(string page) {
			return client.GetStringAsync("http://127.0.0.1:" + Port + "/Lists/Notice/" + page).Result;
		}

		// Posts the form of the page with its hidden fields and the given name endings and values.
		static string Post(string page, string form, params string[] fields) {
			// Matches only hidden inputs whose attributes come in exactly the order type, name,
			// id, value. Values are HTML-decoded so that entities such as &amp; post back as the
			// characters the browser would send.
			Dictionary<string, string> values = Regex.Matches(form, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
				.ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
			for (int i = 0; i < fields.Length; i += 2) {
				// ASP.NET prefixes names with naming container IDs, so a field is found by the
				// ending of its name. The first name in the page with that ending wins: "$OK"
				// picks the first name that ends in $OK.
				Match name = Regex.Match(form, "name=\"([^\"]*" + Regex.Escape(fields[i]) + ")\"");
				Assert.IsTrue(name.Success, fields[i] + " is not in the form");
				// fields alternates name ending and value. A value replaces a hidden value of the
				// same name.
				values[name.Groups[1].Value] = fields[i + 1];
			}
			HttpResponseMessage response = client.PostAsync("http://127.0.0.1:" + Port + "/Lists/Notice/" + page, new FormUrlEncodedContent(values)).Result;
			return response.Content.ReadAsStringAsync().Result;
		}

		// The titles of the items that the list view shows.
		static string Titles(string html) {
			// Takes the first cell of each row written as <tr><td>. No such rows gives "", which
			// is what the no-match case asserts.
			return string.Join(";", Regex.Matches(html, "<tr><td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value));
		}

		/// <summary>
		/// The unfiltered view in the order the page shows it.
		/// </summary>
		const string All = "Meeting notice;Network maintenance;Holiday notice;Canteen menu";
		/// <summary>
		/// The same text that the query manager puts into ViewEmpty in RulesTests.
		/// </summary>
		const string NotFound = "未找到符合查询条件的记录。";

		// Searches the page: one value, two values ANDed, a value matching nothing, no value.
		static void AssertSearches(string page, string title, string body, string search) {
			// Every Post below starts again from this one fetched form, so the searches are
			// independent rather than chained.
			string form = Get(page);
			Assert.AreEqual(All, Titles(form));
			Assert.AreEqual("Meeting notice;Holiday notice", Titles(Post(page, form, title, "notice", search, "查询")));
			// The upper-case value checks that matching ignores case. With the title also set, the
			// two conditions are ANDed, and one item is left.
			Assert.AreEqual("Meeting notice", Titles(Post(page, form, title, "notice", body, "FRIDAY", search, "查询")));
			string none = Post(page, form, body, "zzz", search, "查询");
			Assert.AreEqual("", Titles(none));
			StringAssert.Contains(none, NotFound);
			// Posting only the button, with no inputs filled in, gives the whole list, so an empty
			// input adds no condition.
			Assert.AreEqual(All, Titles(Post(page, form, search, "查询")));
		}

		[TestMethod]
		public void ListQueryWebPartFiltersTheListView() {
			// The ListQuery web part names its inputs ft_<field>$ctl00$TextField.
			AssertSearches("AllItems.aspx", "ft_Title$ctl00$TextField", "ft_Body$ctl00$TextField", "btnSearches");
		}

		[TestMethod]
		public void ListQueryToolPartSavesColumnsAndFieldOrder() {
			// Opens the pane of the web part with ID ListQuery, through the same URL form that
			// RegisterShowToolPanelControl builds.
			string pane = Get("AllItems.aspx?ToolPaneView=2&WebPartID=ListQuery");
			StringAssert.Contains(pane, "查询条件设置");
			// Checkboxes are posted as "on", as browsers do. ViewOrder0=2 and ViewOrder1=1 swap
			// the two fields, so Body comes before Title.
			string[] fields = { "ShouldDisplayTitle", "on", "ShouldDisplayBody", "on", "ViewOrder0", "2", "ViewOrder1", "1", "$OK", "确定" };
			// An empty column count and 7 are rejected with two different messages. 1 is accepted
			// and gives one label and input per row.
			StringAssert.Contains(Post("AllItems.aspx?ToolPaneView=2&WebPartID=ListQuery", pane, fields.Concat(new[] { "txtColumnsNum", "" }).ToArray()), "您必须输入介于1和6之间的整数");
			StringAssert.Contains(Post("AllItems.aspx?ToolPaneView=2&WebPartID=ListQuery", pane, fields.Concat(new[] { "txtColumnsNum", "7" }).ToArray()), "值必须是介于1和6之间的整数");
			string saved = Post("AllItems.aspx?ToolPaneView=2&WebPartID=ListQuery", pane, fields.Concat(new[] { "txtColumnsNum", "1" }).ToArray());
			// Checks the postback response and a fresh Get, so the setting must be saved, not just
			// shown.
			foreach (string page in new[] { saved, Get("AllItems.aspx") }) {
				// One label and input a row, Body before Title.
				StringAssert.Matches(page, new Regex(@"Body: </td><td[^>]*><input[^>]*ft_Body[^>]*/></td>\s*</tr>.*Title: </td><td[^>]*><input[^>]*ft_Title[^>]*/></td>\s*</tr>", RegexOptions.Singleline));
				// Modified was not ticked, so it has no input.
				StringAssert.DoesNotMatch(page, new Regex("ft_Modified"));
			}
		}

		[TestMethod]
		public void SmartQueryWebPartFiltersTheXsltListView() {
			AssertSearches("Smart.aspx", "QueryTitle$ctl00$TextField", "QueryBody$ctl00$TextField", "$Search");
		}

		[TestMethod]
		public void SmartQueryWebPartAsksForTheLayoutAndReportsABadOne() {
			string page = Get("Smart.aspx");
			// HtmlAttributeEncode turns the & in the pane URL into &amp;.
			StringAssert.Contains(page, "请<a href=\"/Lists/Notice/Smart.aspx?ToolPaneView=2&amp;WebPartID=NoLayout\">打开工具窗格</a>，设置“布局控件路径（LayoutControlPath）”");
			string pane = Get("Smart.aspx?ToolPaneView=2&WebPartID=NoLayout");
			string bad = Post("Smart.aspx?ToolPaneView=2&WebPartID=NoLayout", pane, "LayoutControlPath", "~/_CONTROLTEMPLATES/Missing.ascx", "$OK", "确定");
			// HtmlEncode writes the apostrophes of the exception message as &#39;.
			StringAssert.Contains(bad, "<div class=\"ms-error\">The file &#39;/_CONTROLTEMPLATES/Missing.ascx&#39; does not exist.</div>");
			// The bad layout path is reported, but the list view still shows every item.
			Assert.AreEqual(All, Titles(bad));
			// Clearing the path brings the prompt back.
			StringAssert.Contains(Post("Smart.aspx?ToolPaneView=2&WebPartID=NoLayout", pane, "LayoutControlPath", "", "$OK", "确定"), "打开工具窗格");
		}
	}
}
