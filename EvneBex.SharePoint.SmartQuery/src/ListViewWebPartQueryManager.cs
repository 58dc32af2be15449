/*
 * Applies or resets a CAML Where filter on a classic ListViewWebPart by editing its ListViewXml;
 * restoring copies the view's HtmlSchemaXml back.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

namespace EvneBex.SharePoint.SmartQuery
{
    internal class ListViewWebPartQueryManager : ListWebPartQueryManager
    {
        private ListViewWebPart webpart;
        private SPView view;

        public ListViewWebPartQueryManager(ListViewWebPart wp, SPView view)
        {
            this.webpart = wp;
            this.view = view;
        }

        /// <summary>
        /// Parses the part's view XML, replaces its Where through the base helper, and writes the
        /// serialized result back.
        /// </summary>
        public override void ChangeQuerySchema(string query)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(webpart.ListViewXml);
            this.ChangeSchemaXmlQuery(doc, query);
            webpart.ListViewXml = doc.InnerXml;
        }

        public override void RestoreQuerySchema()
        {
            webpart.ListViewXml = view.HtmlSchemaXml;
        }
    }
}
