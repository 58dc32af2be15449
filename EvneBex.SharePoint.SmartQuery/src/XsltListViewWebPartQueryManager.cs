/*
 * Applies or resets a CAML filter on an XSLT list view web part, accessed through reflection on
 * its XmlDefinition and ViewGuid properties.
 */
using System;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;

namespace EvneBex.SharePoint.SmartQuery
{
    internal class XsltListViewWebPartQueryManager : ListWebPartQueryManager
    {
        private WebPart webpart;
        private SPView view;
        private SPList list;
        private PropertyInfo xmlDefinitionProperty;
        private PropertyInfo viewGuidProperty;

        /// <summary>
        /// Resolves the view once, from the part's ViewGuid; RestoreQuerySchema copies that view's
        /// HtmlSchemaXml back into XmlDefinition.
        /// </summary>
        public XsltListViewWebPartQueryManager(WebPart wp, SPList list)
        {
            webpart = wp;
            xmlDefinitionProperty = wp.GetType().GetProperty("XmlDefinition");
            viewGuidProperty = wp.GetType().GetProperty("ViewGuid");
            view = list.Views[new Guid(viewGuidProperty.GetValue(wp, null).ToString())];
        }

        /// <summary>
        /// Follows the same parse, replace and write-back cycle as the ListViewWebPart manager, but
        /// through the XmlDefinition property setter.
        /// </summary>
        public override void ChangeQuerySchema(string query)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(xmlDefinitionProperty.GetValue(webpart, null).ToString());
            this.ChangeSchemaXmlQuery(doc, query);
            this.xmlDefinitionProperty.SetValue(webpart, doc.InnerXml, null);
        }

        public override void RestoreQuerySchema()
        {
            this.xmlDefinitionProperty.SetValue(webpart, view.HtmlSchemaXml, null);
        }
    }
}
