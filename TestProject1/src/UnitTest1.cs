/*
 * Tests a fluent CAML query builder against a SharePoint list called "Notice". FillNotice runs
 * once before the tests: it creates the list, gives its fields new titles and adds four items.
 * Each test then filters, sorts or limits those items and asserts the count or order of the
 * results. The tests read the data but never change it, so their expected counts depend on the
 * four items added in FillNotice.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using EvneBex.SharePoint.CamlQuery;
using Microsoft.SharePoint;

namespace TestProject1 {
	[TestClass]
	public class UnitTest1 {
		public UnitTest1() {

		}

		// Fills the stand-in site's list "Notice" once, through the object model's own calls.
		[ClassInitialize]
		public static void FillNotice(TestContext context) {
			SPWeb web = new SPSite("http://portal.example:81").RootWeb;
			web.Lists.Add("Notice", "", SPListTemplateType.GenericList);
			SPList list = web.Lists["Notice"];
			list.Fields.Add("Body", SPFieldType.Note, false);
			list.Fields.Add("Field1", SPFieldType.Text, false);
			// Gives Title, Body and Modified new display titles, which the later tests pass to
			// QueryField with false instead of the internal field names.
			foreach (string[] names in new[] { new[] { "Title", "标题" }, new[] { "Body", "正文" }, new[] { "Modified", "修改时间" } }) {
				SPField field = list.Fields.GetField(names[0]);
				field.Title = names[1];
				field.Update();
			}
			object[][] items = {
				new object[] { "Test2", "Second Test", "test2", 3 },
				new object[] { "Test1", "About Test1", "test1", 2 },
				new object[] { "Notice", "Plain", null, -5 },
				new object[] { "Test3", "Third", "b", 4 },
			};
			foreach (object[] values in items) {
				SPListItem item = list.Items.Add();
				item["Title"] = values[0];
				item["Body"] = values[1];
				item["Field1"] = values[2];
				// Each offset is counted from the current time, so the +3, +2 and +4 items fall
				// after the later test's cutoff of tomorrow and the -5 item falls before it.
				item["Modified"] = DateTime.Now.AddDays((int)values[3]);
				item.Update();
			}
		}

		[TestMethod]
		public void TestBasicQuery() {
			SPSite site = new SPSite("http://portal.example:81");
			SPList list = site.RootWeb.Lists["Notice"];
			QueryField field = new QueryField("Field1");
			// The Field1 values are test2, test1, null and b, and none contains "aa", so only the
			// Test1 item matches.
			CamlExpression exp = (field == "test1") | field.Contains("aa");
			var items = ListQuery.Select(field).From(list).Where(exp).OrderBy(field).GetItems();
			Assert.IsTrue(items.Count == 1);
		}

		[TestMethod]
		public void TestQueryByDisplayName() {
			SPSite site = new SPSite("http://portal.example:81");
			SPList list = site.RootWeb.Lists["Notice"];
			QueryField field = new QueryField("标题", false);
			CamlExpression exp = field.Contains("Test1");
			var items = ListQuery.Select(field).From(list).Where(exp).OrderBy(field).GetItems();
			Assert.IsTrue(items.Count == 1);
		}

		[TestMethod]
		public void TestQueryByDisplayName2() {
			SPSite site = new SPSite("http://portal.example:81");
			SPList list = site.RootWeb.Lists["Notice"];
			TypedQueryField<DateTime> dateField = new TypedQueryField<DateTime>("修改时间", false);
			CamlExpression exp = dateField >= DateTime.Now.AddDays(1);
			var items = ListQuery.Select(dateField).From(list).Where(exp).OrderBy(dateField).GetItems();
			// The items dated +3, +2 and +4 days pass the filter and the -5 item does not, giving
			// 3.
			Assert.IsTrue(items.Count == 3);
		}

		[TestMethod]
		public void TestLimit() {
			SPSite site = new SPSite("http://portal.example:81");
			SPList list = site.RootWeb.Lists["Notice"];
			QueryField field = new QueryField("标题", false);
			// Test1, Test2 and Test3 all match, so the count of 1 shows that the leading 1 caps
			// the rows returned.
			var items = ListQuery.Select(1).From(list).Where(field.Contains("Test")).OrderBy(field).GetItems();
			Assert.IsTrue(items.Count == 1);
		}

		[TestMethod]
		public void TestOrderBy() {
			SPSite site = new SPSite("http://portal.example:81");
			SPList list = site.RootWeb.Lists["Notice"];
			QueryField field = new QueryField("标题", false);
			var items = ListQuery.From(list).Where(field.Contains("Test")).OrderBy(field).GetItems();
			Assert.IsTrue(items[0].Title == "Test1");
			items = ListQuery.From(list).Where(field.Contains("Test")).OrderBy(field, false).GetItems();
			// With false the sort order is descending, so Test3 comes first.
			Assert.IsTrue(items[0].Title == "Test3");
		}

		[TestMethod]
		public void TestGetDataTable() {
			SPSite site = new SPSite("http://portal.example:81");
			SPList list = site.RootWeb.Lists["Notice"];
			QueryField field = new QueryField("标题", false);
			QueryField field2 = new QueryField("正文", false);
			// Three titles contain "Test", but only the "About Test1" body contains "Test1", so
			// one row is returned, under the cap of 2.
			var table = ListQuery.Select(2,field,field2).From(list).Where(field.Contains("Test") & field2.Contains("Test1")).OrderBy(field).GetDataTable();
			Assert.IsTrue(table.Rows.Count == 1);
		}
	}
}
