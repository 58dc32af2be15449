// Stand-in for SharePoint's web part pages (Microsoft.SharePoint.WebPartPages) on Mono's System.Web: the
// web part base, the tool pane with its tool parts, and the list view web parts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage { None, Personal, Shared }

    [AttributeUsage(AttributeTargets.Property)]
    public class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage)
        {
            Storage = storage;
        }

        public Storage Storage { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public string FriendlyName { get; private set; }
    }

    /// <summary>
    /// Renders and posts back its child controls on Mono, knows its zone, and keeps the properties set
    /// in the tool pane (those with WebPartStorage or WebBrowsable) in memory for later requests of
    /// the page.
    /// </summary>
    public abstract class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        private static readonly Dictionary<string, Dictionary<PropertyInfo, object>> s_Stored = new Dictionary<string, Dictionary<PropertyInfo, object>>();

        public new ControlCollection Controls
        {
            get
            {
                EnsureChildControls();
                return ((Control)this).Controls;
            }
        }

        /// <summary>
        /// Direction always reads NotSet here and the setter discards the value, whereas
        /// SharePoint's web part keeps the direction it is given.
        /// </summary>
        public override ContentDirection Direction
        {
            get { return ContentDirection.NotSet; }
            set { }
        }

        public WebPartZoneBase Zone
        {
            get { return Parent as WebPartZoneBase; }
        }

        public bool UseDefaultStyles { get; set; }

        /// <summary>
        /// Only a WebPartToolPart is returned here, whereas SharePoint's default GetToolParts also
        /// adds a CustomPropertyToolPart for the part's own custom properties.
        /// </summary>
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart() };
        }

        private string StorageKey
        {
            get { return Page.AppRelativeVirtualPath + "#" + ID; }
        }

        protected override void OnInit(EventArgs e)
        {
            Dictionary<PropertyInfo, object> stored;
            lock (s_Stored) s_Stored.TryGetValue(StorageKey, out stored);
            if (stored != null)
                foreach (KeyValuePair<PropertyInfo, object> property in stored) property.Key.SetValue(this, property.Value, null);
            base.OnInit(e);
        }

        internal void SaveProperties()
        {
            // Every writable property marked WebPartStorage, or WebBrowsable, is saved into one
            // shared entry per page path and ID, whatever its Storage value; SharePoint keeps
            // Personal properties per user and persists them with the page, not in process memory.
            Dictionary<PropertyInfo, object> values = GetType().GetProperties()
                .Where(p => p.CanWrite && (p.IsDefined(typeof(WebPartStorageAttribute), true) || p.IsDefined(typeof(WebBrowsableAttribute), true)))
                .ToDictionary(p => p, p => p.GetValue(this, null));
            lock (s_Stored) s_Stored[StorageKey] = values;
        }
    }

    public abstract class ToolPart : WebControl, INamingContainer
    {
        public string Title { get; set; }
        public ToolPane ParentToolPane { get; internal set; }

        public WebPartManager WebPartManager
        {
            get { return WebPartManager.GetCurrentWebPartManager(Page); }
        }

        public virtual void ApplyChanges()
        {
        }

        public virtual void SyncChanges()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<h3 class=\"ms-toolpaneheader\">" + HttpUtility.HtmlEncode(Title) + "</h3>");
            base.Render(writer);
        }
    }

    /// <summary>
    /// A text box for each WebBrowsable property of the selected web part.
    /// </summary>
    public class WebPartToolPart : ToolPart
    {
        private readonly Dictionary<PropertyInfo, TextBox> textBoxes = new Dictionary<PropertyInfo, TextBox>();

        public WebPartToolPart()
        {
            Title = "Web 部件属性";
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            foreach (PropertyInfo property in ParentToolPane.SelectedWebPart.GetType().GetProperties().Where(p => p.IsDefined(typeof(WebBrowsableAttribute), true)))
            {
                TextBox textBox = new TextBox { ID = property.Name, Text = Convert.ToString(property.GetValue(ParentToolPane.SelectedWebPart, null)) };
                Controls.Add(new LiteralControl("<div>" + property.Name + "</div>"));
                Controls.Add(textBox);
                textBoxes[property] = textBox;
            }
        }

        public override void ApplyChanges()
        {
            foreach (KeyValuePair<PropertyInfo, TextBox> entry in textBoxes)
                entry.Key.SetValue(ParentToolPane.SelectedWebPart, Convert.ChangeType(entry.Value.Text, entry.Key.PropertyType), null);
        }
    }

    /// <summary>
    /// Shown for the web part named by WebPartID when the page is opened with ToolPaneView=2. OK and
    /// Apply call ApplyChanges then SyncChanges on its tool parts and keep the web part's properties;
    /// OK and Cancel close it.
    /// </summary>
    public class ToolPane : Panel, INamingContainer
    {
        public ToolPane()
        {
            OK = new Button { ID = "OK", Text = "确定" };
            Apply = new Button { ID = "Apply", Text = "应用" };
            Cancel = new Button { ID = "Cancel", Text = "取消" };
        }

        public Button OK { get; private set; }
        public Button Apply { get; private set; }
        public Button Cancel { get; private set; }
        public WebPart SelectedWebPart { get; private set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page.Request.QueryString["ToolPaneView"] == "2")
                SelectedWebPart = WebPartManager.GetCurrentWebPartManager(Page).WebParts
                    .FirstOrDefault(part => part.ID == Page.Request.QueryString["WebPartID"]) as WebPart;
            Visible = SelectedWebPart != null;
            if (!Visible) return;

            foreach (ToolPart toolPart in SelectedWebPart.GetToolParts())
            {
                toolPart.ParentToolPane = this;
                Controls.Add(toolPart);
            }
            OK.Click += delegate { Save(true); };
            Apply.Click += delegate { Save(false); };
            Cancel.Click += delegate { Close(); };
            Controls.Add(OK);
            Controls.Add(Apply);
            Controls.Add(Cancel);
        }

        private void Save(bool close)
        {
            ToolPart[] toolParts = Controls.OfType<ToolPart>().ToArray();
            try
            {
                foreach (ToolPart toolPart in toolParts) toolPart.ApplyChanges();
                foreach (ToolPart toolPart in toolParts) toolPart.SyncChanges();
            }
            catch (Exception)
            {
                // The tool part shows what was wrong, and the pane stays open.
                return;
            }
            SelectedWebPart.SaveProperties();
            if (close) Close();
        }

        private void Close()
        {
            Page.Response.Redirect(Page.Request.Path);
        }
    }

    /// <summary>
    /// Renders the items of its list (by default the page's list and its view) that the Query of its
    /// view XML selects, as a table of the view's fields, or the view's ViewEmpty HTML when none.
    /// </summary>
    public abstract class BaseListViewWebPart : WebPart
    {
        private string listName, viewGuid, schemaXml;

        public string ListName
        {
            get { return listName ?? SPContext.Current.List.ID.ToString("B"); }
            set { listName = value; }
        }

        public string ViewGuid
        {
            get { return viewGuid ?? List.Views[0].ID.ToString("B"); }
            set { viewGuid = value; }
        }

        protected string SchemaXml
        {
            get { return schemaXml ?? List.Views[new Guid(ViewGuid)].HtmlSchemaXml; }
            set { schemaXml = value; }
        }

        private SPList List
        {
            get { return SPContext.Current.Web.Lists.Find(list => list.ID == new Guid(ListName)); }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(SchemaXml);
            XmlNode viewFields = doc.DocumentElement.SelectSingleNode("ViewFields");
            SPQuery query = new SPQuery { Query = doc.DocumentElement.SelectSingleNode("Query").InnerXml, ViewFields = viewFields.InnerXml };
            SPList list = List;
            SPListItemCollection items = list.GetItems(query);
            if (items.Count == 0)
            {
                XmlNode viewEmpty = doc.DocumentElement.SelectSingleNode("ViewEmpty");
                if (viewEmpty != null) writer.Write(viewEmpty.InnerText);
                return;
            }

            string[] names = viewFields.ChildNodes.Cast<XmlElement>().Select(f => f.GetAttribute("Name")).ToArray();
            writer.Write("<table class=\"ms-listviewtable\"><tr>");
            foreach (string name in names) writer.Write("<th>" + HttpUtility.HtmlEncode(list.Fields.GetFieldByInternalName(name).Title) + "</th>");
            foreach (SPListItem item in items)
                writer.Write("</tr><tr>" + string.Concat(names.Select(name => "<td>" + HttpUtility.HtmlEncode(Convert.ToString(item[name])) + "</td>")));
            writer.Write("</tr></table>");
        }
    }

    public class ListViewWebPart : BaseListViewWebPart
    {
        public string ListViewXml
        {
            get { return SchemaXml; }
            set { SchemaXml = value; }
        }
    }

    public class XsltListViewWebPart : BaseListViewWebPart
    {
        public string XmlDefinition
        {
            get { return SchemaXml; }
            set { SchemaXml = value; }
        }
    }
}
