using System;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.WebPartPages;

namespace EvneBex.SharePoint.SmartQuery
{
    /// <summary>
    /// Base web part that shows a message, or an error, inside itself instead of failing the page.
    /// </summary>
    public class BaseSPWebPart : WebPart
    {
        /// <summary>
        /// Shows the text with linkText as a link that opens the tool pane for this web part.
        /// </summary>
        protected void RegisterShowToolPanelControl(string before, string linkText, string after)
        {
            string url = Page.Request.Path + "?ToolPaneView=2&WebPartID=" + HttpUtility.UrlEncode(ID);
            Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(before) + "<a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">"
                + HttpUtility.HtmlEncode(linkText) + "</a>" + HttpUtility.HtmlEncode(after)));
        }

        protected void RegisterError(Exception ex)
        {
            Controls.Add(new LiteralControl("<div class=\"ms-error\">" + HttpUtility.HtmlEncode(ex.Message) + "</div>"));
        }
    }
}
