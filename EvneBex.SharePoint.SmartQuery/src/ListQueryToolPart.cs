/*
 * Builds the editor pane for a ListQueryWebPart: a text box for the column count (1 to 6) and a
 * table of the list's columns, each with a show checkbox and a position drop-down. OnInit builds
 * the controls, using the saved selection and the view of the list's view part on the same page;
 * saved columns come first and checked, then the remaining view columns unchecked. ApplyChanges
 * writes the count and the ordered, separator-joined titles from FieldCheckBoxGroup back to the
 * web part and rebuilds the pane. SyncChanges copies the web part's values into the controls. A
 * client script shifts the other position drop-downs whenever one of them changes.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;
using System.Web;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace EvneBex.SharePoint.SmartQuery
{
	class ListQueryToolPart : ToolPart
	{
		private Label lblColumnsNum;
		private Table tblContent;
		private TextBox txtColumnsNum;
		private RangeValidator valColumnsNum;
		private RequiredFieldValidator valColumnsNumReq;
		private ListQueryWebPart webPart;
		private SPList _currentList = null;
		/// <summary>
		/// Null until CreateChildControls finds a view of the list on the page; SyncChanges and
		/// ApplyChanges read it.
		/// </summary>
		private FieldCheckBoxGroup tblFieldCheck = null;

		public ListQueryToolPart(ListQueryWebPart listQueryPart)
		{
			webPart = listQueryPart;
			// The list is taken once here; CreateChildControls and the Web and Site properties all
			// read this field.
			_currentList = listQueryPart.List;
			this.Title = "查询条件设置";
		}


		public override void ApplyChanges()
		{
			try
			{
				Page.Validate();
				if (!Page.IsValid)
				{
					// Page must be valid in order to allow changes
					throw new ApplicationException("某些控件含有无效信息");
				}

				try
				{
					webPart.SuspendRedraw();
					// Parsing is reached only after both validators have passed, so the text is an
					// integer from 1 to 6.
					webPart.ColumnsNum = Int32.Parse(txtColumnsNum.Text);
					webPart.SelectedFields = tblFieldCheck.GetSelectedFields();
					webPart.ResumeRedraw();

					// Rebuilding reads the just-saved SelectedFields again, so checked columns
					// move to the top in their chosen order. CreateChildControls clears Controls
					// first.
					this.ChildControlsCreated = false;
					this.EnsureChildControls();
				}
				catch (Exception ex)
				{
					// The message is placed at the top of this pane and the exception is rethrown
					// to the caller.
					Controls.AddAt(0, new LiteralControl("<div class='ms-toolpaneerror'>" + ex.Message + "</div>"));
					throw;
				}
			}
			catch
			{
				throw;
			}
		}

		protected override void CreateChildControls()
		{
			// Clearing first lets the pane be rebuilt from empty, both at OnInit and after each
			// ApplyChanges.
			Controls.Clear();
			try
			{
				CreateMaxColumnContent();

				SPList CurrentList = _currentList;
				ListViewWebPart LVWP = null;
				SPView spView = null;
				// Takes the view from the first ListViewWebPart of the current list on the page and
				// stops there. An XsltListViewWebPart is read through reflection and does not stop
				// the loop, so a later matching part replaces its view. Views of other lists are
				// skipped.
				string listIDString = "{" + CurrentList.ID.ToString() + "}";
				foreach (System.Web.UI.WebControls.WebParts.WebPart part in WebPartManager.WebParts)
				{
					// This is an exact type match, so a subclass of ListViewWebPart falls through
					// to the name test below.
					if (part.GetType() == typeof(ListViewWebPart))
					{
						LVWP = part as ListViewWebPart;
						// The part's ListName is compared, ignoring case, with the list ID in
						// braces built above.
						if (string.Compare(LVWP.ListName, listIDString, true) != 0)
							continue;
						spView = CurrentList.Views[new Guid(LVWP.ViewGuid)];
						break;
					}
					else if (part.GetType().Name == "XsltListViewWebPart")
					{
						// ListName and ViewGuid are read by property name through reflection,
						// without a compile-time reference to this part type.
						if (string.Compare(Convert.ToString(part.GetType().GetProperty("ListName").GetValue(part, null)), listIDString, true) != 0)
							continue;
						object guid = part.GetType().GetProperty("ViewGuid").GetValue(part, null);
						spView = CurrentList.Views[new Guid(guid.ToString())];
					}
				}
				if (spView != null)
				{
					// The checkbox group gets one position per row: one per view field and one per
					// saved column no longer in the view, so each position drop-down offers 1 to that
					// count.
					int positions = spView.ViewFields.Count;
					// Example: a view of 4 fields, a saved hidden-free "Owner" that is missing
					// from the view and a saved "Title" that is in it give 5 positions.
					if (webPart.SelectedFields != null)
					{
						foreach (string fieldTitle in webPart.SelectedFields.Split(ListQueryWebPart.s_FieldSeparator))
						{
							// Saved titles that are no longer in the list are skipped here and
							// below. They get no row, so they drop out of the saved selection at
							// the next apply.
							if (!CurrentList.Fields.ContainsField(fieldTitle))
								continue;
							SPField field = CurrentList.Fields.GetField(fieldTitle);
							if (!field.Hidden && !spView.ViewFields.Exists(field.InternalName))
								positions++;
						}
					}
					// The constructor has already added the header row, so the rows below follow
					// it.
					tblFieldCheck = new FieldCheckBoxGroup(positions);

					string[] selectedFields = null;
					if (webPart.SelectedFields != null)
					{

						selectedFields = webPart.SelectedFields.Split(ListQueryWebPart.s_FieldSeparator);

						// Saved columns are added first, checked and in saved order, so their
						// starting positions 1, 2, ... reproduce the saved order.
						foreach (string fieldTitle in selectedFields)
						{
							if (!CurrentList.Fields.ContainsField(fieldTitle))
							{
								continue;
							}
							SPField field = CurrentList.Fields.GetField(fieldTitle);
							if (!field.Hidden)
							{
								tblFieldCheck.AddSeparatorItem();
								tblFieldCheck.AddCheckField(field, true);
							}
						}
					}

					int selectedFieldsCount = selectedFields == null ? 0 : selectedFields.Length;

					// View fields whose title is among the saved entries were added above; the
					// rest are appended unchecked after them.
					foreach (string internalName in spView.ViewFields)
					{
						SPField field = CurrentList.Fields.GetFieldByInternalName(internalName);
						// With nothing saved, selectedFields is null and the lookup returns -1, so
						// every non-hidden view field gets a row.
						if (IndexOfSelectedFields(selectedFields, field.Title) < 0)
						{
							if (!field.Hidden)
							{
								tblFieldCheck.AddSeparatorItem();
								tblFieldCheck.AddCheckField(field);
							}
						}
					}
				}
				this.Controls.Add(tblFieldCheck);
				ChildControlsCreated = true;
			}
			catch (Exception ex)
			{
				// A failure while building shows its message above what was built instead of
				// failing the page, and OK and Apply are turned off.
				Controls.AddAt(0, new LiteralControl("<div class='ms-toolpaneerror'>" + ex.Message + "</div>"));
				ParentToolPane.OK.Enabled = false;
				ParentToolPane.Apply.Enabled = false;
			}
		}

		public override void SyncChanges()
		{
			try
			{
				// This copies saved values into controls that already exist; OnInit builds them
				// through EnsureChildControls.
				txtColumnsNum.Text = webPart.ColumnsNum.ToString();
				tblFieldCheck.SetSelectedFields(webPart.SelectedFields);
			}
			catch (Exception ex)
			{
				Controls.AddAt(0, new LiteralControl("<div class='ms-toolpaneerror'>" + ex.Message + "</div>"));
			}
		}


		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// If Cancel triggered validation, an invalid column count would keep the user from
			// leaving the pane.
			ParentToolPane.Cancel.CausesValidation = false;
			this.EnsureChildControls();
		}


		/// <summary>
		/// Returns the index of a matching entry or -1, checking from both ends toward the middle,
		/// so a later duplicate can be found before the first one. Example: with ["B","C","A"] and
		/// "A", at i = 0 fields[0] misses and fields[2] matches, so 2 is returned. A null array
		/// gives -1.
		/// </summary>
		private int IndexOfSelectedFields(string[] fields, string field)
		{
			if (fields == null)
				return -1;

			for (int i = 0; i < fields.Length; i++)
			{
				if (fields[i] == field)
				{
					return i;
				}

				if (fields[fields.Length - i - 1] == field)
				{
					return fields.Length - i - 1;
				}

				// For an odd length the loop stops when both ends meet at the middle entry.
				if (i == fields.Length - i - 1)
					break;
			}

			return -1;
		}


		/// <summary>
		/// Adds the column-count section to the pane: a separator, the label with the text box,
		/// both validators, then another separator, each in its own row.
		/// </summary>
		private void CreateMaxColumnContent()
		{
			tblContent = new Table();
			Controls.Add(tblContent);
			tblContent.Width = Unit.Percentage(100);

			AddCell(tblContent, new ToolPartItemSeparator());

			txtColumnsNum = new TextBox();
			txtColumnsNum.ID = "txtColumnsNum";
			// This starts from the saved value, and SyncChanges sets it again later.
			txtColumnsNum.Text = webPart.ColumnsNum.ToString();
			txtColumnsNum.Attributes.Add("style", "text-align:right;");
			txtColumnsNum.Width = Unit.Pixel(50);
			// The label text and tooltip come from the attributes on the web part's ColumnsNum
			// property.
			lblColumnsNum = GetParentPropertyValue("ColumnsNum");
			TableCell cell = AddCell(tblContent, lblColumnsNum);
			cell.Controls.Add(txtColumnsNum);
			valColumnsNum = new RangeValidator();
			valColumnsNum.Type = ValidationDataType.Integer;
			valColumnsNum.MinimumValue = "1";
			valColumnsNum.MaximumValue = "6";
			valColumnsNum.Text = "值必须是介于1和6之间的整数";
			valColumnsNum.ControlToValidate = txtColumnsNum.ID;
			valColumnsNum.Display = ValidatorDisplay.Dynamic;
			valColumnsNum.CssClass = "ms-toolpaneerror";
			valColumnsNum.Style["color"] = "";
			cell = AddCell(tblContent, valColumnsNum);
			// RangeValidator does not test empty input, so only this validator keeps an empty box
			// from reaching Int32.Parse in ApplyChanges.
			valColumnsNumReq = SetUpRequiredFieldValidator(txtColumnsNum, "您必须输入介于1和6之间的整数");
			cell.Controls.Add(valColumnsNumReq);

			AddCell(tblContent, new ToolPartItemSeparator());
		}

		/// <summary>
		/// Puts the control in a new single-cell row and returns the cell, so callers can add more
		/// controls beside it.
		/// </summary>
		private TableCell AddCell(Table tbl, Control child)
		{

			TableRow row = new TableRow();
			TableCell cell = new TableCell();
			cell.Controls.Add(child);
			tbl.Rows.Add(row);
			row.Cells.Add(cell);

			return cell;
		}


		/// <summary>
		/// The text comes from FriendlyNameAttribute, or else the property name, and the tooltip
		/// from DescriptionAttribute. If the selected web part has no such property, the label is
		/// empty.
		/// </summary>
		private Label GetParentPropertyValue(string propertyName)
		{
			PropertyInfo pi = ParentToolPane.SelectedWebPart.GetType().GetProperty(propertyName);
			Label lbl = new Label();
			if (pi != null)
			{
				object[] attributes = pi.GetCustomAttributes(typeof(FriendlyNameAttribute), false);
				if (attributes.Length > 0)
				{
					FriendlyNameAttribute attribute = attributes[0] as FriendlyNameAttribute;

					lbl.Text = attribute.FriendlyName;
				}
				else
				{
					lbl.Text = pi.Name;
				}
				attributes = pi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
				if (attributes.Length > 0)
				{
					System.ComponentModel.DescriptionAttribute attribute = attributes[0] as System.ComponentModel.DescriptionAttribute;

					lbl.ToolTip = attribute.Description;
				}
			}
			return lbl;
		}


		private RequiredFieldValidator SetUpRequiredFieldValidator(Control c, string text)
		{

			RequiredFieldValidator validator = new RequiredFieldValidator();
			validator.ControlToValidate = c.ID;
			validator.EnableClientScript = true;
			validator.Display = ValidatorDisplay.Dynamic;
			validator.CssClass = "ms-toolpaneerror";
			validator.Style["color"] = "";
			validator.Text = text;

			return validator;
		}

		private SPWeb Web
		{
			get { return _currentList.ParentWeb; }
		}

		private SPSite Site
		{
			get { return _currentList.ParentWeb.Site; }
		}
	}

	/// <summary>
	/// A table with a header row and then, for each column, a separator row plus a row of five
	/// cells: checkbox, spacer, title label, position drop-down and spacer. GetSelectedFields and
	/// SetSelectedFields find the checkbox, label and drop-down at cell indexes 0, 2 and 3, so this
	/// cell order must stay as it is.
	/// </summary>
	class FieldCheckBoxGroup : Table
	{
		/// <summary>
		/// This is the number of positions in each drop-down and the numSelects passed to the
		/// client script.
		/// </summary>
		private int _maxLength = 0;
		public int MaxLength
		{
			get { return _maxLength; }
			set { _maxLength = value; }
		}

		public FieldCheckBoxGroup(int maxLength)
		{
			_maxLength = maxLength;
			this.Width = Unit.Percentage(100);
			this.Attributes.Add("cellPadding", "2");
			this.Attributes.Add("cellSpacing", "0");
			this.Attributes.Add("border", "0");
			CreateHeader();
		}

		/// <summary>
		/// Counts AddCheckField calls, starting from -1. It numbers the ViewOrder drop-downs from 0
		/// and sets the starting position of each one.
		/// </summary>
		private int _index = -1;

		private void CreateHeader()
		{
			// Create table header:
			TableRow headerRow = new TableRow();

			TableCell cellVis = CreateFieldCell();
			cellVis.HorizontalAlign = HorizontalAlign.Center;
			cellVis.VerticalAlign = VerticalAlign.Top;
			cellVis.Attributes.Add("nowrap", "true");
			cellVis.Controls.Add(new HeaderTextControl("显示"));
			headerRow.Controls.Add(cellVis);

			headerRow.Controls.Add(CreateSeperatorCell());

			TableCell cellName = CreateFieldCell();
			cellName.VerticalAlign = VerticalAlign.Top;
			cellName.Controls.Add(new HeaderTextControl("栏名"));
			headerRow.Controls.Add(cellName);

			TableCell cellLoc = CreateFieldCell();
			cellLoc.HorizontalAlign = HorizontalAlign.Center;
			cellLoc.VerticalAlign = VerticalAlign.Top;
			cellLoc.Attributes.Add("nowrap", "true");
			cellLoc.Controls.Add(new HeaderTextControl("位置"));
			headerRow.Controls.Add(cellLoc);

			headerRow.Controls.Add(CreateSeperatorCell());


			this.Controls.Add(headerRow);
		}

		internal static TableCell CreateFieldCell()
		{
			TableCell cell = new TableCell();


			return cell;
		}


		internal static TableCell CreateSeperatorCell()
		{
			TableCell cell = new TableCell();
			cell.Attributes.Add("width", "10");
			cell.Controls.Add(new LiteralControl("&nbsp;"));

			return cell;
		}

		public void AddSeparatorItem()
		{
			TableRow separatorRow = new TableRow();
			TableCell separatorCell = new TableCell();

			// The span of 5 matches the five cells of the header and field rows.
			separatorCell.Attributes.Add("colspan", "5");
			separatorCell.Controls.Add(new ToolPartItemSeparator());
			separatorRow.Controls.Add(separatorCell);
			this.Rows.Add(separatorRow);
		}


		public void AddCheckField(SPField field, bool isChecked)
		{
			_index++;
			TableRow row = new TableRow();

			TableCell cellCB = CreateFieldCell();
			cellCB.HorizontalAlign = HorizontalAlign.Center;
			cellCB.VerticalAlign = VerticalAlign.Top;

			CheckBox cb = new CheckBox();
			// The checkbox ID comes from the internal name, and the label's AssociatedControlID
			// makes clicking the title toggle the box.
			cb.ID = "ShouldDisplay" + field.InternalName;
			cb.Text = string.Empty;
			cb.Checked = isChecked;
			cellCB.Controls.Add(cb);
			row.Controls.Add(cellCB);

			row.Controls.Add(CreateSeperatorCell());

			TableCell cellField = CreateFieldCell();

			Label lab = new Label();
			lab.Text = field.Title;
			lab.AssociatedControlID = cb.ID;
			cellField.Controls.Add(lab);
			row.Controls.Add(cellField);

			TableCell cellLocation = new TableCell();
			cellLocation.VerticalAlign = VerticalAlign.Middle;
			cellLocation.Attributes.Add("noWrap", "true");
			DropDownList dp = new DropDownList();
			SetFieldLocation(dp, MaxLength);
			// The IDs run ViewOrder0, ViewOrder1, ... in row order, and the Reorder script looks
			// them up by these names under the naming container's UniqueID.
			dp.ID = "ViewOrder" + Convert.ToString(_index);
			dp.ToolTip = String.Format("Position from Left: {0}", field.Title);
			// Reorder receives numSelects = MaxLength and reads the drop-downs ViewOrder0 to
			// ViewOrder(MaxLength-1).
			dp.Attributes.Add("onchange", String.Format("Reorder(this, {0}, {1})", _index, MaxLength));
			// The nth field row starts at position n+1.
			dp.SelectedIndex = _index;
			cellLocation.Controls.Add(dp);
			row.Controls.Add(cellLocation);

			row.Controls.Add(CreateSeperatorCell());

			this.Rows.Add(row);
		}

		public void AddCheckField(SPField field)
		{
			AddCheckField(field, false);
		}

		/// <summary>
		/// The items are "1" to length, so an item's SelectedIndex is its position minus one.
		/// </summary>
		private void SetFieldLocation(DropDownList dp, int length)
		{
			dp.Items.Clear();

			for (int i = 0; i < length; i++)
			{
				dp.Items.Add(Convert.ToString(i + 1));
			}
		}


		/// <summary>
		/// Writes the Reorder script before the table, with {ViewOrder} replaced by the drop-downs'
		/// form-name prefix. Reorder finds the one position that no drop-down holds, which was the
		/// changed drop-down's old value. It then moves every other drop-down between the old and
		/// new values by one. Example: with positions 1,2,3, setting the third to 1 leaves 3 free,
		/// so the others at 1 and 2 move to 2 and 3, giving 2,3,1.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			string script =
			@" <script language=JavaScript>
                function Reorder(eSelect, iCurrentField, numSelects)
            {
                var eForm = eSelect.form;
                var iNewOrder = eSelect.selectedIndex + 1;
                var iPrevOrder;
                var positions = new Array(numSelects);
                var ix;
                for (ix = 0; ix < numSelects; ix++)
                {
                    positions[ix] = 0;
                }
                for (ix = 0; ix < numSelects; ix++)
                {
                    positions[eSelect.form['{ViewOrder}' + ix].selectedIndex] = 1;
                }
                for (ix = 0; ix < numSelects; ix++)
                {
                    if (positions[ix] == 0)
                    {
                        iPrevOrder = ix + 1;
                        break;
                    }
                }
                if (iNewOrder != iPrevOrder)
                {
                    var iInc = iNewOrder > iPrevOrder? -1:1
                    var iMin = Math.min(iNewOrder, iPrevOrder);
                    var iMax = Math.max(iNewOrder, iPrevOrder);
                    for (var iField = 0; iField < numSelects; iField++)
                    {
                        if (iField != iCurrentField)
                        {
                            if (eSelect.form['{ViewOrder}' + iField].selectedIndex + 1 >= iMin &&
                                eSelect.form['{ViewOrder}' + iField].selectedIndex + 1<= iMax)
                            {
                                eSelect.form['{ViewOrder}' + iField].selectedIndex += iInc;
                            }
                        }
                    }
                }
            }
            </script>";
			writer.Write(script.Replace("{ViewOrder}", this.NamingContainer.UniqueID + "$ViewOrder"));

			base.Render(writer);
		}

		/// <summary>
		/// Checks the boxes whose title is one of the saved entries and clears the others.
		/// </summary>
		public void SetSelectedFields(string selectedFields)
		{
			foreach (TableRow row in Rows)
			{
				// The header and separator rows have no CheckBox in cell 0, so this type test
				// skips them.
				Control ctrl = row.Cells[0].Controls[0];
				if (ctrl is CheckBox)
				{
					CheckBox cb = ctrl as CheckBox;
					Label label = row.Cells[2].Controls[0] as Label;
					cb.Checked = false;
					if (!String.IsNullOrEmpty(selectedFields))
					{
						// Whole entries only: saved "Due Date" does not check a column titled "Date".
						if (Array.IndexOf(selectedFields.Split(ListQueryWebPart.s_FieldSeparator), label.Text) >= 0)
						{
							cb.Checked = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the titles of checked rows, ordered by their position drop-down and joined with
		/// the separator characters, or an empty string if nothing is checked. Example: a checked
		/// "Title" at position 2 and "Owner" at position 1 give "Owner", separator, "Title".
		/// </summary>
		public string GetSelectedFields()
		{
			string fields = string.Empty;
			List<SelectedField> selectList = new List<SelectedField>();
			foreach (TableRow row in Rows)
			{
				Control ctrl = row.Cells[0].Controls[0];
				if (ctrl is CheckBox)
				{
					CheckBox cb = ctrl as CheckBox;
					if (cb.Checked)
					{
						string fieldTitle = (row.Cells[2].Controls[0] as Label).Text;
						int index = (row.Cells[3].Controls[0] as DropDownList).SelectedIndex;
						selectList.Add(new SelectedField { FieldName = fieldTitle, Index = index });
					}
				}
			}


			// List.Sort is not stable, so rows that share a position come out in no fixed order.
			selectList.Sort(new OrderByComparer());
			foreach (SelectedField field in selectList)
			{
				if (String.IsNullOrEmpty(fields))
				{
					fields = field.FieldName;
				}
				else
				{
					fields += new string(ListQueryWebPart.s_FieldSeparator) + field.FieldName;
				}
			}

			return fields;
		}
	}

	/// <summary>
	/// Orders entries by ascending drop-down index.
	/// </summary>
	class OrderByComparer : IComparer<SelectedField>
	{
		public int Compare(SelectedField x, SelectedField y)
		{
			return x.Index.CompareTo(y.Index);
		}
	}

	struct SelectedField
	{
		public string FieldName { get; set; }
		public int Index { get; set; }
	}

	/// <summary>
	/// Render is replaced, so only a full-width dotted div is written; the control's own attributes
	/// and children are not rendered.
	/// </summary>
	class ToolPartItemSeparator : WebControl
	{
		protected override void Render(HtmlTextWriter output)
		{
			output.Write("<div style='width:100%' class='UserDottedLine'></div>");
		}
	}

	/// <summary>
	/// A literal whose text is rendered in bold; the group's header cells use it.
	/// </summary>
	class HeaderTextControl : LiteralControl
	{
		public HeaderTextControl(string text)
			: base(text)
		{
		}

		protected override void Render(HtmlTextWriter output)
		{
			output.Write(String.Format("<b>{0}</b>", this.Text));
		}
	}
}
