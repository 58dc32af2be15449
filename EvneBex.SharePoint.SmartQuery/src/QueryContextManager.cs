/*
 * Declares an internal class with no members or behavior.
 */
using System.Web.UI;
using EvneBex.SharePoint.CamlQuery;
using Microsoft.SharePoint;

namespace EvneBex.SharePoint.SmartQuery
{
    class QueryContextManager
    {

    }
}
