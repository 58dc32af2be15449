// Stand-in for SharePoint's lists, fields, views and items (Microsoft.SharePoint), kept in memory.
// GetItems(SPQuery) evaluates the CAML it is given: Where (And, Or, Eq, Neq, Geq, Leq, Contains),
// OrderBy, ViewFields and RowLimit; text is compared ignoring case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { GenericList = 100 }

    public enum SPFieldType { Text, Note, DateTime }

    public enum SPControlMode { Invalid, Display, Edit, New }

    public class SPListCollection : List<SPList>
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPList this[string title]
        {
            get
            {
                SPList list = Find(l => l.Title == title);
                if (list == null) throw new ArgumentException("List '" + title + "' does not exist.");
                return list;
            }
        }

        /// <summary>
        /// description and templateType are ignored. Every list gets the same Title and Modified
        /// fields and one view, where SharePoint stores the description and builds the list from
        /// the template.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            SPList list = new SPList(web, title);
            Add(list);
            return list.ID;
        }
    }

    public class SPList
    {
        /// <summary>
        /// Internal and read-only here, unlike SharePoint, where SPList.Title is public and
        /// settable.
        /// </summary>
        internal readonly string Title;

        internal SPList(SPWeb web, string title)
        {
            ID = Guid.NewGuid();
            ParentWeb = web;
            Title = title;
            Fields = new SPFieldCollection();
            Fields.Add("Title", SPFieldType.Text, true);
            Fields.Add("Modified", SPFieldType.DateTime, false);
            Views = new SPViewCollection { new SPView(this) };
            Items = new SPListItemCollection(this, null);
        }

        public Guid ID { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPViewCollection Views { get; private set; }
        public SPListItemCollection Items { get; private set; }

        public SPListItemCollection GetItems(SPQuery query)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Query>" + query.Query + "</Query>");
            XmlNode where = doc.DocumentElement.SelectSingleNode("Where");
            IEnumerable<SPListItem> items = Items.Where(item => where == null || Matches(item, (XmlElement)where.FirstChild));

            foreach (XmlElement fieldRef in doc.DocumentElement.SelectNodes("OrderBy/FieldRef").Cast<XmlElement>().Reverse())
            {
                string name = fieldRef.GetAttribute("Name");
                int direction = string.Equals(fieldRef.GetAttribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
                items = items.OrderBy(item => item, Comparer<SPListItem>.Create((x, y) => direction * CompareValues(x[name], y[name])));
            }
            if (query.RowLimit > 0) items = items.Take((int)query.RowLimit);

            doc.LoadXml("<ViewFields>" + query.ViewFields + "</ViewFields>");
            string[] viewFields = doc.DocumentElement.ChildNodes.Cast<XmlElement>().Select(f => f.GetAttribute("Name")).ToArray();
            SPListItemCollection result = new SPListItemCollection(this, viewFields.Length == 0 ? null : viewFields);
            result.AddRange(items);
            return result;
        }

        private static bool Matches(SPListItem item, XmlElement condition)
        {
            if (condition.Name == "And") return Matches(item, (XmlElement)condition.ChildNodes[0]) && Matches(item, (XmlElement)condition.ChildNodes[1]);
            if (condition.Name == "Or") return Matches(item, (XmlElement)condition.ChildNodes[0]) || Matches(item, (XmlElement)condition.ChildNodes[1]);

            object value = item[((XmlElement)condition.SelectSingleNode("FieldRef")).GetAttribute("Name")];
            string text = condition.SelectSingleNode("Value").InnerText;
            if (value == null) return condition.Name == "Neq";
            if (condition.Name == "Contains") return value.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;

            object operand = value is DateTime ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : value is string ? text : Convert.ChangeType(text, value.GetType(), CultureInfo.InvariantCulture);
            int order = CompareValues(value, operand);
            switch (condition.Name)
            {
                case "Eq": return order == 0;
                case "Neq": return order != 0;
                case "Geq": return order >= 0;
                case "Leq": return order <= 0;
                default: throw new NotSupportedException("CAML operator " + condition.Name);
            }
        }

        private static int CompareValues(object x, object y)
        {
            if (x is string || y is string) return string.Compare(x as string, y as string, StringComparison.OrdinalIgnoreCase);
            return Comparer.Default.Compare(x, y);
        }
    }

    public class SPField
    {
        internal SPField(string internalName, SPFieldType type, bool required)
        {
            InternalName = internalName;
            Title = internalName;
            Type = type;
            Required = required;
        }

        public string InternalName { get; private set; }
        public string Title { get; set; }
        public SPFieldType Type { get; private set; }
        public bool Required { get; set; }
        public bool Hidden { get; set; }

        public BaseFieldControl FieldRenderingControl
        {
            get { return new BaseFieldControl { Field = this }; }
        }

        /// <summary>
        /// Empty in this stub. Changes such as a new Title take effect at once, where SharePoint
        /// needs Update to save them.
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPFieldCollection : List<SPField>
    {
        internal SPFieldCollection()
        {
        }

        /// <summary>
        /// Adds a field whose internal name is the given name.
        /// </summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            // The internal name is the display name unchanged. SharePoint encodes characters such
            // as spaces in the internal name.
            Add(new SPField(strDisplayName, type, bRequired));
            return strDisplayName;
        }

        public bool ContainsField(string name)
        {
            return Find(f => f.InternalName == name) != null || Find(f => f.Title == name) != null;
        }

        /// <summary>
        /// The field with this internal name, else the one with this title.
        /// </summary>
        public SPField GetField(string name)
        {
            SPField field = Find(f => f.InternalName == name) ?? Find(f => f.Title == name);
            if (field == null) throw new ArgumentException("Field '" + name + "' does not exist.");
            return field;
        }

        public SPField GetFieldByInternalName(string name)
        {
            SPField field = Find(f => f.InternalName == name);
            if (field == null) throw new ArgumentException("Field '" + name + "' does not exist.");
            return field;
        }
    }

    /// <summary>
    /// The list's one view: every field that is not hidden, no query, and an empty ViewEmpty.
    /// </summary>
    public class SPView
    {
        private readonly SPList list;

        internal SPView(SPList list)
        {
            this.list = list;
            ID = Guid.NewGuid();
        }

        public Guid ID { get; private set; }

        public SPViewFieldCollection ViewFields
        {
            get
            {
                SPViewFieldCollection fields = new SPViewFieldCollection();
                fields.AddRange(list.Fields.Where(f => !f.Hidden).Select(f => f.InternalName).ToArray());
                return fields;
            }
        }

        public string HtmlSchemaXml
        {
            get
            {
                string fieldRefs = string.Concat(ViewFields.Cast<string>().Select(name => "<FieldRef Name=\"" + name + "\" />"));
                return "<View><Query /><ViewFields>" + fieldRefs + "</ViewFields><ViewEmpty /></View>";
            }
        }
    }

    public class SPViewFieldCollection : StringCollection
    {
        public bool Exists(string internalName)
        {
            return Contains(internalName);
        }
    }

    public class SPViewCollection : List<SPView>
    {
        public SPView this[Guid id]
        {
            get { return Find(v => v.ID == id); }
        }
    }

    public class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal SPListItem(SPList list)
        {
            this.list = list;
        }

        public object this[string fieldName]
        {
            get
            {
                object value;
                values.TryGetValue(list.Fields.GetField(fieldName).InternalName, out value);
                return value;
            }
            set { values[list.Fields.GetField(fieldName).InternalName] = value; }
        }

        public string Title
        {
            get { return this["Title"] as string; }
        }

        public void Update()
        {
            if (!list.Items.Contains(this)) list.Items.Add(this);
        }
    }

    public class SPListItemCollection : List<SPListItem>
    {
        private readonly SPList list;
        private readonly string[] viewFields;

        internal SPListItemCollection(SPList list, string[] viewFields)
        {
            this.list = list;
            this.viewFields = viewFields;
        }

        /// <summary>
        /// A new item of the list, added to it by its Update().
        /// </summary>
        public SPListItem Add()
        {
            return new SPListItem(list);
        }

        /// <summary>
        /// One column per view field of the query (every field when it named none), one row per item.
        /// </summary>
        public DataTable GetDataTable()
        {
            // An empty collection gives an empty table here, whereas SharePoint's GetDataTable
            // returns null when there are no items.
            string[] names = viewFields ?? list.Fields.Select(f => f.InternalName).ToArray();
            DataTable table = new DataTable();
            foreach (string name in names) table.Columns.Add(name, typeof(object));
            foreach (SPListItem item in this) table.Rows.Add(names.Select(name => item[name] ?? DBNull.Value).ToArray());
            return table;
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public uint RowLimit { get; set; }
    }
}
