using System.Web.UI;
using Microsoft.SharePoint;

using EvneBex.SharePoint.CamlQuery;

namespace EvneBex.SharePoint.SmartQuery
{
    /// <summary>
    /// A query control bound to one field: the given one, or the one named by FieldName (internal
    /// name or title) in the current list.
    /// </summary>
    public abstract class BaseQueryControl : Control, INamingContainer, IQueryControl
    {
        private SPField _Field;

        protected BaseQueryControl()
        {
            ShowTitle = true;
        }

        protected BaseQueryControl(SPField field)
            : this()
        {
            _Field = field;
            FieldName = field.InternalName;
        }

        public string FieldName { get; set; }

        /// <summary>
        /// Whether the field's title is shown before the input.
        /// </summary>
        public bool ShowTitle { get; set; }

        public SPField Field
        {
            get
            {
                if (_Field == null) _Field = QueryContext.List.Fields.GetField(FieldName);
                return _Field;
            }
        }

        public SPContext QueryContext
        {
            get { return SPContext.Current; }
        }

        public abstract CamlExpression QueryExpression { get; }
    }
}
