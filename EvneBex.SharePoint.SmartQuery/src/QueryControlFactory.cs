/*
 * Picks a query input control for a SharePoint field and stamps the field's internal name on it.
 * It tests the field's value type first and then the field class in a fixed order, and falls back
 * to a text control.
 */
using System;
using Microsoft.SharePoint;
using System.Web;
using EvneBex.SharePoint.CamlQuery;

namespace EvneBex.SharePoint.SmartQuery
{
    class QueryControlFactory
    {
        public static IQueryControl GetQueryControl(SPField field)
        {
            IQueryControl qc = null;

            // This test comes first, so any date-valued field gets the date control whatever its
            // class.
            if (field.FieldValueType == typeof(DateTime))
            {
                qc = new QueryControlDate();
            }
            else if (field is SPFieldChoice) 
            {
                qc = new QueryControlChoice(field);
            }
            else if (field is SPFieldMultiChoice)
            {
                // SPFieldChoice derives from SPFieldMultiChoice, so the earlier test takes
                // single-choice fields and only multi-choice fields reach this branch.
                qc = new QueryControlMultiChioce(field);
            }
            else if (field is SPFieldBoolean) 
            {
                qc = new QueryControlBoolean(field);
            }
            else if (field is SPFieldUser)
            {
                qc = new QueryControlUser(field);
            }
            else if (field is SPFieldAttachments)
            {
                qc = new QueryControlAttachments();
            }
            else
            {
                qc = new QueryControlText();
            }

            // Runs for every branch; field must be non-null, since its value type is already read
            // above.
            qc.FieldName = field.InternalName;

            return qc;
        }
    }
}
