using System;
using System.Globalization;
using System.Security;
using Microsoft.SharePoint;

namespace EvneBex.SharePoint.CamlQuery
{
    /// <summary>
    /// A CAML condition: a field compared with a value, or two conditions joined by &amp; (And) or
    /// | (Or). It is never true or false on its own, so &amp;&amp; joins like &amp;.
    /// </summary>
    public class CamlExpression
    {
        private readonly string _Operator;
        private readonly QueryField _Field;
        private readonly object _Value;
        private readonly CamlExpression _Left;
        private readonly CamlExpression _Right;

        internal CamlExpression(string op, QueryField field, object value)
        {
            _Operator = op;
            _Field = field;
            _Value = value;
        }

        private CamlExpression(string op, CamlExpression left, CamlExpression right)
        {
            _Operator = op;
            _Left = left;
            _Right = right;
        }

        public static CamlExpression operator &(CamlExpression left, CamlExpression right)
        {
            return new CamlExpression("And", left, right);
        }

        public static CamlExpression operator |(CamlExpression left, CamlExpression right)
        {
            return new CamlExpression("Or", left, right);
        }

        public static bool operator true(CamlExpression expression)
        {
            return false;
        }

        public static bool operator false(CamlExpression expression)
        {
            return false;
        }

        /// <summary>
        /// The CAML of this condition against the list, which gives each field its internal name and
        /// each value its field's type.
        /// </summary>
        internal string ToCaml(SPList list)
        {
            if (_Left != null)
                return "<" + _Operator + ">" + _Left.ToCaml(list) + _Right.ToCaml(list) + "</" + _Operator + ">";

            SPField field = _Field.GetField(list);
            string value = _Value is DateTime
                ? "<Value Type=\"" + field.Type + "\" IncludeTimeValue=\"TRUE\">" + ((DateTime)_Value).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)
                : "<Value Type=\"" + field.Type + "\">" + SecurityElement.Escape(Convert.ToString(_Value, CultureInfo.InvariantCulture));
            return "<" + _Operator + "><FieldRef Name=\"" + field.InternalName + "\" />" + value + "</Value></" + _Operator + ">";
        }
    }
}
