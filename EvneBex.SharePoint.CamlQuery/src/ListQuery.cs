using System.Data;
using System.Linq;
using Microsoft.SharePoint;

namespace EvneBex.SharePoint.CamlQuery
{
    /// <summary>
    /// A query of one list: ListQuery.Select(fields).From(list).Where(condition).OrderBy(field), then
    /// GetItems() or GetDataTable(). Without fields every field is returned; a row limit of 0 is none.
    /// </summary>
    public class ListQuery
    {
        private readonly SPList _List;
        private readonly uint _RowLimit;
        private readonly QueryField[] _Fields;
        private CamlExpression _Where;
        private string _OrderBy = "";

        internal ListQuery(SPList list, uint rowLimit, QueryField[] fields)
        {
            _List = list;
            _RowLimit = rowLimit;
            _Fields = fields;
        }

        public static ListQuerySelection Select(params QueryField[] fields)
        {
            return new ListQuerySelection(0, fields);
        }

        public static ListQuerySelection Select(uint rowLimit, params QueryField[] fields)
        {
            return new ListQuerySelection(rowLimit, fields);
        }

        public static ListQuery From(SPList list)
        {
            return new ListQuery(list, 0, new QueryField[0]);
        }

        public ListQuery Where(CamlExpression expression)
        {
            _Where = expression;
            return this;
        }

        public ListQuery OrderBy(QueryField field)
        {
            return OrderBy(field, true);
        }

        /// <summary>
        /// Sorts by the field, after any field given before; ascending false sorts descending.
        /// </summary>
        public ListQuery OrderBy(QueryField field, bool ascending)
        {
            _OrderBy += field.FieldRef(_List, ascending ? "" : " Ascending=\"FALSE\"");
            return this;
        }

        public SPListItemCollection GetItems()
        {
            SPQuery query = new SPQuery();
            query.Query = (_Where == null ? "" : CamlBuilder.Where(_List, _Where)) + (_OrderBy == "" ? "" : "<OrderBy>" + _OrderBy + "</OrderBy>");
            query.ViewFields = string.Concat(_Fields.Select(f => f.FieldRef(_List, "")));
            query.RowLimit = _RowLimit;
            return _List.GetItems(query);
        }

        public DataTable GetDataTable()
        {
            return GetItems().GetDataTable();
        }
    }

    /// <summary>
    /// The fields and row limit chosen by ListQuery.Select, waiting for the list.
    /// </summary>
    public class ListQuerySelection
    {
        private readonly uint _RowLimit;
        private readonly QueryField[] _Fields;

        internal ListQuerySelection(uint rowLimit, QueryField[] fields)
        {
            _RowLimit = rowLimit;
            _Fields = fields;
        }

        public ListQuery From(SPList list)
        {
            return new ListQuery(list, _RowLimit, _Fields);
        }
    }
}
