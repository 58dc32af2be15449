using Microsoft.SharePoint;

namespace EvneBex.SharePoint.CamlQuery
{
    public static class CamlBuilder
    {
        /// <summary>
        /// The Where element of the condition, with its fields and values resolved through the list.
        /// </summary>
        public static string Where(SPList list, CamlExpression expression)
        {
            return "<Where>" + expression.ToCaml(list) + "</Where>";
        }
    }
}
