/*
 * Exposes one CAML filter expression; callers here skip null values.
 */
using EvneBex.SharePoint.CamlQuery;

namespace EvneBex.SharePoint.SmartQuery
{
    public interface ICamlProvider
    {
        CamlExpression QueryExpression { get;}
    }
}
