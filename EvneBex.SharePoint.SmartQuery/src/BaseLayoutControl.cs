/*
 * Combines the CAML query expressions of a user control's direct child controls into a single
 * expression and caches it. Each child implementing ICamlProvider adds its non-null expression,
 * joined to the earlier ones with the & operator.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using EvneBex.SharePoint.CamlQuery;

namespace EvneBex.SharePoint.SmartQuery
{
    public class BaseLayoutControl : UserControl, ICamlProvider
    {
        private CamlExpression _Expression;
        public virtual CamlExpression QueryExpression
        {
            get
            {
                // A non-null result is cached, so later reads skip the children; a null result is
                // not cached, and the children are asked again on the next read.
                if (_Expression != null) return _Expression;

                // Only direct children are visited; providers nested deeper are not reached.
                foreach (Control child in Controls)
                {
                    if (child is ICamlProvider)
                    {
                        ICamlProvider cp = (ICamlProvider)child;
                        // Children yielding A, null and B give A & B; a child yielding null is
                        // skipped.
                        CamlExpression camlExpression = cp.QueryExpression;

                        if (camlExpression != null)
                        {
                            if (_Expression == null)
                                _Expression = cp.QueryExpression;
                            else if (camlExpression != null)
                                _Expression = (_Expression & cp.QueryExpression);
                            
                        }
                    }
                }

                return _Expression;
            }
        }
    }
}
