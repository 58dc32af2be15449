/*
 * Tests the library and web parts directly against in-memory lists, with no site running. NewList
 * adds a Note field named Body to the list's built-in fields. View wraps the list's view in a
 * ListViewWebPart that carries Schema.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using EvneBex.SharePoint.CamlQuery;
using EvneBex.SharePoint.SmartQuery;
using Microsoft.SharePoint;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ListViewWebPart = Microsoft.SharePoint.WebPartPages.ListViewWebPart;
using XsltListViewWebPart = Microsoft.SharePoint.WebPartPages.XsltListViewWebPart;

namespace TestProject1 {
	// The rules beneath the searches: the CAML the library writes, the query manager's schema edits and
	// the tool part's field matching.
	[TestClass]
	public class RulesTests {
		/// <summary>
		/// Has a Where on Title and an empty ViewEmpty. Parts that must stay unchanged are compared
		/// with this exact text.
		/// </summary>
		const string Schema = "<View><Query><Where><Eq><FieldRef Name=\"Title\" /><Value Type=\"Text\">old</Value></Eq></Where></Query><ViewFields /><ViewEmpty /></View>";

		static SPList NewList(string title) {
			SPWeb web = new SPSite("http://rules.example").RootWeb;
			web.Lists.Add(title, "", SPListTemplateType.GenericList);
			SPList list = web.Lists[title];
			list.Fields.Add("Body", SPFieldType.Note, false);
			return list;
		}

		static ListViewWebPart View(SPList list) {
			// Format "B" gives the GUID in braces.
			return new ListViewWebPart { ListName = list.ID.ToString("B"), ViewGuid = list.Views[0].ID.ToString("B"), ListViewXml = Schema };
		}

		[TestMethod]
		public void WhereResolvesDisplayNamesAndTypesValues() {
			SPList list = NewList("Where");
			list.Fields.GetField("Body").Title = "正文";
			TypedQueryField<DateTime> modified = new TypedQueryField<DateTime>("Modified", false);
			// Because operator false always returns false, x && y becomes x & y, with both sides
			// evaluated. "正文" and "Modified" are found as display names, and each is written as
			// its internal name.
			CamlExpression exp = ((new QueryField("Title") != "a&b") && (modified <= new DateTime(2026, 1, 2, 3, 4, 5))) | new QueryField("正文", false).Contains("x");
			// SecurityElement.Escape writes a&b as a&amp;b. The DateTime is formatted with a
			// literal Z and no conversion, so 03:04:05 stays 03:04:05.
			Assert.AreEqual("<Where><Or><And><Neq><FieldRef Name=\"Title\" /><Value Type=\"Text\">a&amp;b</Value></Neq>"
				+ "<Leq><FieldRef Name=\"Modified\" /><Value Type=\"DateTime\" IncludeTimeValue=\"TRUE\">2026-01-02T03:04:05Z</Value></Leq></And>"
				+ "<Contains><FieldRef Name=\"Body\" /><Value Type=\"Note\">x</Value></Contains></Or></Where>", CamlBuilder.Where(list, exp));
		}

		[TestMethod]
		public void QueryManagerReplacesTheWhereOfTheFirstListViewOfTheList() {
			SPList list = NewList("Shown");
			ListViewWebPart other = View(NewList("Other")), first = View(list), second = View(list);
			XsltListViewWebPart otherXslt = new XsltListViewWebPart { ListName = other.ListName, ViewGuid = other.ViewGuid, XmlDefinition = Schema };
			string where = "<Where><Contains><FieldRef Name=\"Title\" /><Value Type=\"Text\">x</Value></Contains></Where>";
			// The parts are an XSLT view and a list view of another list, and two views of this
			// list. Only the first view of this list may change.
			ListWebPartQueryManager.ChangeWebPartsQuery(list, new WebPartCollection(new WebPart[] { otherXslt, other, first, second }), where);
			Assert.AreEqual(Schema, otherXslt.XmlDefinition);
			Assert.AreEqual(Schema, other.ListViewXml);
			Assert.AreEqual(Schema, second.ListViewXml);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(first.ListViewXml);
			Assert.AreEqual(where, doc.SelectSingleNode("View/Query/Where").OuterXml);
			// ViewEmpty holds the markup as text, so InnerText compares it unescaped.
			Assert.AreEqual("<font color='red'><b>未找到符合查询条件的记录。</b></font>", doc.SelectSingleNode("View/ViewEmpty").InnerText);
		}

		[TestMethod]
		public void FieldCheckBoxGroupChecksExactlyTheSavedTitles() {
			SPList list = NewList("Dates");
			list.Fields.Add("Date", SPFieldType.DateTime, false);
			list.Fields.Add("Due Date", SPFieldType.DateTime, false);
			FieldCheckBoxGroup group = new FieldCheckBoxGroup(2);
			group.AddCheckField(list.Fields.GetField("Date"), true);
			group.AddCheckField(list.Fields.GetField("Due Date"));
			// "Title" is not in the group and is skipped. "Date" stays unchecked even though it is
			// part of "Due Date", because titles match whole.
			group.SetSelectedFields("Title;Due Date");
			Assert.AreEqual("Due Date", group.GetSelectedFields());
		}

		[TestMethod]
		public void ListQueryWebPartSkipsBlankSelectedFields() {
			// The empty entry between ;; and the one after the trailing ; give no label.
			ListQueryWebPart part = new ListQueryWebPart { SelectedFields = "Title;;Body;" };
			Table panel = (Table)part.Controls[0];
			// Reads the LiteralControl that is first in each cell of the panel's first row.
			Assert.AreEqual("Title: ;Body: ", string.Join(";", panel.Rows[0].Cells.Cast<TableCell>().Select(cell => cell.Controls[0]).OfType<LiteralControl>().Select(label => label.Text)));
		}
	}
}
