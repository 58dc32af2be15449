/*
 * A CAML provider that is tied to one list field by name.
 */
using System;

using EvneBex.SharePoint.CamlQuery;

namespace EvneBex.SharePoint.SmartQuery
{
    public interface IQueryControl : ICamlProvider
    {
        String FieldName { get; set; }
    }
}
