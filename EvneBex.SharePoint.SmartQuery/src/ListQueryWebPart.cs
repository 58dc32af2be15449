/*
 * Builds a search panel for a SharePoint list and pushes the resulting filter into a list view web
 * part on the same page. SelectedFields is split on ';', and each field gets a label cell and a
 * QueryControlField cell, with ColumnsNum pairs per row. OnInit builds these controls early.
 * OnLoad then reads QueryExpression, which ANDs together every child ICamlProvider expression and
 * caches the result. That expression is turned into Where XML by CamlBuilder and handed to
 * ListWebPartQueryManager. The manager rewrites the first list view of the same list found in this
 * part's zone.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

using EvneBex.SharePoint.CamlQuery;

namespace EvneBex.SharePoint.SmartQuery
{
    [XmlRoot(Namespace="EvneBex.SharePoint.SmartQuery"), DefaultProperty("Text"), ToolboxData("<{0}:ListQueryWebPart runat=server></{0}:ListQueryWebPart>")]
    public class ListQueryWebPart : WebPart, ICamlProvider
    {
        /// <summary>
        /// Splits SelectedFields in CreateChildControls; for example "Title;Created" gives two
        /// search fields.
        /// </summary>
        internal static char[] s_FieldSeparator = new char[] { ';' };// 默认列名分隔符

        public ListQueryWebPart()
        {
        }

        /// <summary>
        /// 取得查询所在的SPSite，如果查询在Web窗口访问可能返回NULL；
        /// </summary>
        public SPSite Site
        {
            get { return ItemContext.Site; }
        }

        /// <summary>
        /// 取得查询所在的SPWeb；
        /// </summary>
        public SPWeb Web
        {
            // Like Site and List, this reads through ItemContext, which is null when there is no
            // current HTTP request.
            get { return ItemContext.Web; }
        }

        /// <summary>
        /// 取得查询相关的List。
        /// </summary>
        public SPList List
        {
            get
            {
                // This is the list whose ID selects the view web part to filter in OnLoad.
                return ItemContext.List;
            }
        }

        /// <summary>
        /// 重载取得本部件在Web页面中定制用SPContext对象；
        /// </summary>
        public virtual SPContext ItemContext
        {
            // Returns null when HttpContext.Current is null; otherwise it returns the SPContext of
            // the current request.
            get
            {
                SPContext itemContext = null;
                HttpContext current = HttpContext.Current;
                if (current != null)
                {
                    itemContext = SPContext.GetContext(current);
                }
                return itemContext;
            }
        }

        /// <summary>
        /// Holds field internal names separated by ';'. A null or empty value builds no panel, so
        /// QueryExpression stays null and OnLoad changes nothing.
        /// </summary>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DefaultValue(""), WebPartStorageAttribute(Storage.Personal), System.ComponentModel.Description("格式为Title|Create|Modified")]
        [FriendlyName("选中Field的InternalName字符串")]
        public string SelectedFields
        {
            get { return _selectedFields; }
            set { _selectedFields = value; }
        }
        private string defaultTitle;
        /// <summary>
        /// While this is true, DoRedraw does nothing; ResumeRedraw clears it and rebuilds once.
        /// </summary>
        private bool redrawingSuspended = false;

        private string _selectedFields;
        private int columnsNum = 4;
        /// <summary>
        /// Holds every search row; QueryExpression walks its rows and cells to collect filters.
        /// </summary>
        private Table tbSimpleSearch = new Table();
        private Table tbButtonSearch = new Table();
        /// <summary>
        /// The same Button instance is placed into the panel on every rebuild.
        /// </summary>
        private Button btnSearches = new Button();
        
        /// <summary>
        /// Sets the number of label and field pairs per row. It is also a divisor in
        /// CreateSimpleLabel and CreateSimpleField, so 0 throws DivideByZeroException as soon as a
        /// field is laid out.
        /// </summary>
        [System.ComponentModel.Browsable(true), WebPartStorageAttribute(Storage.Personal), System.ComponentModel.Description("输入查询面板的列数，默认为4列。"), System.ComponentModel.DefaultValue(4)]
        [FriendlyName("显示列数")]
        public int ColumnsNum
        {
            get { return columnsNum; }
            set { columnsNum = value; }
        }

        protected override void CreateChildControls() 
        {
			// Returns early once the controls are built; DoRedraw resets the flag to force a
			// rebuild.
			if (base.ChildControlsCreated) return;
            Controls.Clear();
            try 
            {
                base.UseDefaultStyles = false;

                if (!string.IsNullOrEmpty(SelectedFields))
                {
                    // 生成基本查询栏
                    Controls.Add(this.tbSimpleSearch);

                    this.tbSimpleSearch.ID = "tbSimpleSearch";
                    this.tbSimpleSearch.Attributes.Add("class", "ms-toolbar");
                    this.tbSimpleSearch.Attributes.Add("width", "100%");
                    this.tbSimpleSearch.Attributes.Add("cellpadding", "2");
                    this.tbSimpleSearch.Attributes.Add("cellspacing", "2");
                    this.tbSimpleSearch.Attributes.Add("border", "0");

                    Controls.Add(this.tbSimpleSearch);
                    // The table is a field that outlives Controls.Clear above, so its old rows are
                    // removed here before a rebuild.
                    this.tbSimpleSearch.Controls.Clear();

                    // Empty entries, for example from a trailing ';', are skipped.
                    string[] fields = SelectedFields.Split(s_FieldSeparator, StringSplitOptions.RemoveEmptyEntries);
                    // Each field adds two cells. After ColumnsNum fields the row is committed and
                    // followed by a separator row spanning ColumnsNum*2 cells. With ColumnsNum 4
                    // and 5 fields you get a row of 4 pairs, a separator, a row with 1 pair, then
                    // the button row. With exactly 4 fields the last data row is added empty.
                    TableRow searchTr = new TableRow();
                    int cols = 0;
                    foreach (string fld in fields)
                    {
                        searchTr.Controls.Add(CreateSimpleLabel(fld));
                        searchTr.Controls.Add(CreateSimpleField(fld));
                        cols++;
                        if (cols == ColumnsNum)
                        {
                            cols = 0;
                            this.tbSimpleSearch.Rows.Add(searchTr);
                            TableRow tr = new TableRow();
                            TableCell cell = new TableCell();
                            cell.Attributes.Add("colspan", Convert.ToString(ColumnsNum * 2));
                            cell.Controls.Add(new ToolPartItemSeparator());
                            tr.Cells.Add(cell);
                            this.tbSimpleSearch.Controls.Add(tr);
                            searchTr = new TableRow();
                        }
                    }
                    // Commits the last, possibly partial or empty, row of fields.
                    this.tbSimpleSearch.Rows.Add(searchTr);

                    // The search button always ends up in the last row, after all field rows.
                    TableRow buttonsTr = new TableRow();
                    buttonsTr.Controls.Add(CreateSearchButton());
                    this.tbSimpleSearch.Rows.Add(buttonsTr);
                }

                base.ChildControlsCreated = true;
            } 
            catch (Exception exception)
            {
                throw exception;
            }
		}

        /// <summary>
        /// Building the child controls during Init means the field controls exist when posted
        /// values are loaded and when OnLoad reads QueryExpression.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            EnsureChildControls();
        }

        /// <summary>
        /// 将查询结果转换为CamlExpression形式。
        /// </summary>
        public virtual CamlExpression QueryExpression
        {
            get
            {
                // Once a non-null expression is computed it is returned on every later call. A
                // null result is not cached, so it is recomputed on each access.
                if(this._Expression != null) return this._Expression;
                foreach (TableRow row in tbSimpleSearch.Rows)
                {
                    foreach (TableCell cell in row.Cells)
                    {
                        // Only the first control of each cell is checked. Label cells hold a
                        // LiteralControl, and the separator and button cells hold other controls,
                        // so only children implementing ICamlProvider contribute.
                        Control ctrl = cell.Controls[0];
                        if (ctrl is ICamlProvider)
                        {
                            ICamlProvider iq = (ICamlProvider)ctrl;
                            // Child controls that return null are skipped, so an empty search
                            // field adds no condition.
                            if (iq.QueryExpression != null)
                            {
                                // Conditions are ANDed in table order using CamlExpression's &&
                                // operator. For example, filled Title and Status fields give Title
                                // && Status.
                                if(this._Expression == null) this._Expression = iq.QueryExpression;
                                             else this._Expression = this._Expression && iq.QueryExpression;
                            }
                        }
                    }
                }
                return this._Expression;
            }
        }
        /// <summary>
        /// Cache behind QueryExpression; it is filled on the first non-null computation.
        /// </summary>
        private CamlExpression _Expression;

        /// <summary>
        /// 重载取得查询面板的ToolPart：WebPartToolPart和自身扩展查询面板ListQueryToolPart;
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            // The custom ListQueryToolPart goes at index 0, ahead of the standard WebPartToolPart
            // at index 1.
            ToolPart[] toolParts = new ToolPart[2];
            WebPartToolPart wptp = new WebPartToolPart();

            toolParts[1] = wptp;
            try
            {
                ListQueryToolPart sqtp = new ListQueryToolPart(this);
                sqtp.ID = "ListQueryToolPart";
                toolParts[0] = sqtp;
            }
            catch (Exception exception)
            {
                throw exception;
            }
            return toolParts;
        }        

        /// <summary>
        /// Pair with ResumeRedraw to change several properties and rebuild only once.
        /// </summary>
        public void SuspendRedraw()
        {
            redrawingSuspended = true;
        }

        public void ResumeRedraw()
        {
            redrawingSuspended = false;
            // Rebuilds immediately unless another suspension has been set in between.
            DoRedraw();
        }

        protected override void OnLoad(EventArgs e) 
        {
            base.OnLoad (e);

            // With no conditions the view web parts are left exactly as they are.
            if(QueryExpression == null ) return;
            // Converts the combined expression into a CAML Where XML string, using the list's
            // definitions.
            string qxml = CamlBuilder.Where(List,QueryExpression);
            
            // Hands the Where XML to ListWebPartQueryManager.ChangeWebPartsQuery. The search is
            // limited to parts in this web part's own zone, and the first view part bound to List
            // gets its query replaced.
            SetCurrentListViewSchemaQuery(qxml);
        }
        
        private CamlExpression AppendExpression(
                CamlExpression expr1, CamlExpression expr2)
        {
            if(expr1 == null) return expr2;
            CamlExpression expr = expr1;
            expr = expr && expr2;
            return expr;
        }
        private void SetCurrentListViewSchemaQuery(string qxml)
        {
            // An empty string means nothing to apply; the static manager checks this as well.
            if (string.IsNullOrEmpty(qxml)) return;
            
            ListWebPartQueryManager.ChangeWebPartsQuery(this.List, Zone.WebParts, qxml);
        }

        private void ChangeSchemaXmlQuery(XmlDocument doc, string query)
        {
            if (string.IsNullOrEmpty(query)) return;
            string innerQuery = GetInnerQuery(query);
            if (innerQuery == "") return;
            XmlNode queryele = doc.DocumentElement.SelectSingleNode("Query");
            XmlNode whereele = queryele.SelectSingleNode("Where");

            string oldWhereQuery = string.Empty;
            if (whereele != null)
            {
                queryele.RemoveChild(whereele);
                oldWhereQuery = whereele.InnerXml;
            }
            XmlNode newWhereElement = doc.CreateElement("Where");
            string newQuery = string.Empty;
            if (!string.IsNullOrEmpty(oldWhereQuery))
            {
                newQuery = string.Format("<And>{0}{1}</And>", oldWhereQuery, innerQuery);
            }
            else
            {
                newQuery = innerQuery;
            }
            newWhereElement.InnerXml = newQuery;
            queryele.AppendChild(newWhereElement);
            XmlNode ViewEmptyele = doc.DocumentElement.SelectSingleNode("ViewEmpty");
            ViewEmptyele.InnerXml = "<HTML><![CDATA[<font color='red'>" + ResourcesHelper.GetResourceString("NoFoundItems", "未找到符合查询条件的记录。") + "</font>]]></HTML>";
        }

        /// <summary>
        /// 只取本次查询返回的Caml内嵌Where查询部分；
        /// </summary>
        /// <param name="q">返回的Where查询部分的XML表达式；</param>
        /// <returns></returns>
        private string GetInnerQuery(string q)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(q);

            return doc.DocumentElement.InnerXml;
        }

        /// <summary>
        /// Clearing ChildControlsCreated makes EnsureChildControls run CreateChildControls again
        /// from scratch.
        /// </summary>
        private void DoRedraw()
        {
            if (redrawingSuspended == false)
            {
                base.ChildControlsCreated = false;

                EnsureChildControls();
            }
        }

        /// <summary>
        /// Produces the caption cell, showing the raw field name followed by a colon, for example
        /// "Title: ".
        /// </summary>
        private TableCell CreateSimpleLabel(string field)
        {
            TableCell cell = new TableCell();

            cell.VerticalAlign = VerticalAlign.Middle;
            cell.HorizontalAlign = HorizontalAlign.Left;

            int fldsColWidth = 100 / this.ColumnsNum;
            cell.Controls.Add(new LiteralControl(field + ": "));

            return cell;
        }

        /// <summary>
        /// Produces the input cell. Its width is 80/ColumnsNum percent using integer division, so 4
        /// columns give 20% and 3 give 26%. The control ID is "ft_" plus the field name, for
        /// example "ft_Title", so a field listed twice gives two controls with the same ID.
        /// </summary>
        private TableCell CreateSimpleField(string field)
        {
            TableCell cell = new TableCell();

            cell.VerticalAlign = VerticalAlign.Middle;
            cell.HorizontalAlign = HorizontalAlign.Left;
            int cols = 80 / this.ColumnsNum;
            cell.Attributes.Add("style", "width: " + cols.ToString() + "%; ");
            cell.Attributes.Add("nowrap", "true");
            
            QueryControlField fieldControl = new QueryControlField();
            fieldControl.ID = "ft_" + field;
            fieldControl.FieldName = field;
            fieldControl.ShowTitle = false;

            cell.Controls.Add(fieldControl);

            return cell;
        }

        /// <summary>
        /// Spans ColumnsNum*2 cells so the button row covers every label and field column and sits
        /// right-aligned.
        /// </summary>
        private TableCell CreateSearchButton()
        {
            TableCell cell = new TableCell();

            cell.VerticalAlign = VerticalAlign.Bottom;
            cell.HorizontalAlign = HorizontalAlign.Right;
            cell.ColumnSpan = ColumnsNum * 2;

            btnSearches.ID = "btnSearches";
            btnSearches.Attributes.Add("class", "ms-ButtonHeightWidth");
            btnSearches.Text = ResourcesHelper.GetResourceString("Search", "查询");

            cell.Controls.Add(btnSearches);

            return cell;
        }
    }
}
