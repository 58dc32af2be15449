using Microsoft.SharePoint;

namespace EvneBex.SharePoint.CamlQuery
{
    /// <summary>
    /// A list field in a condition, named by its internal name or, with isInternalName false, by its
    /// display name.
    /// </summary>
    public class QueryField
    {
        public QueryField(string name)
            : this(name, true)
        {
        }

        public QueryField(string name, bool isInternalName)
        {
            Name = name;
            IsInternalName = isInternalName;
        }

        public string Name { get; private set; }

        public bool IsInternalName { get; private set; }

        public static CamlExpression operator ==(QueryField field, object value)
        {
            return new CamlExpression("Eq", field, value);
        }

        public static CamlExpression operator !=(QueryField field, object value)
        {
            return new CamlExpression("Neq", field, value);
        }

        public CamlExpression Contains(string value)
        {
            return new CamlExpression("Contains", this, value);
        }

        internal SPField GetField(SPList list)
        {
            return IsInternalName ? list.Fields.GetFieldByInternalName(Name) : list.Fields.GetField(Name);
        }

        internal string FieldRef(SPList list, string attributes)
        {
            return "<FieldRef Name=\"" + GetField(list).InternalName + "\"" + attributes + " />";
        }
    }

    /// <summary>
    /// A field whose values are of type T, which can also be compared with &gt;= and &lt;=.
    /// </summary>
    public class TypedQueryField<T> : QueryField
    {
        public TypedQueryField(string name, bool isInternalName)
            : base(name, isInternalName)
        {
        }

        public static CamlExpression operator >=(TypedQueryField<T> field, T value)
        {
            return new CamlExpression("Geq", field, value);
        }

        public static CamlExpression operator <=(TypedQueryField<T> field, T value)
        {
            return new CamlExpression("Leq", field, value);
        }
    }
}
