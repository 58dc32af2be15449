/*
 * Base for objects that rewrite the query of a list view web part. The static ChangeWebPartsQuery
 * scans a web part collection for the first ListViewWebPart or XsltListViewWebPart bound to the
 * given list. It wraps that part in the matching subclass and calls ChangeQuerySchema. Each
 * subclass loads the part's view XML, passes it to the shared ChangeSchemaXmlQuery, and stores the
 * edited XML back on the part.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

namespace EvneBex.SharePoint.SmartQuery
{
    public abstract class ListWebPartQueryManager
    {
        public abstract void ChangeQuerySchema(string query);

        public abstract void RestoreQuerySchema();

        #region static methods
        public static void ChangeWebPartsQuery(Microsoft.SharePoint.SPList curList, WebPartCollection parts, string qxml)
        {
            if (string.IsNullOrEmpty(qxml)) return;

            // Part list names are compared to the list ID in braces, ignoring case.
            string listIDString = "{" + curList.ID.ToString() + "}";
            //控制此页面中第一个属于当前列表的list View part
            foreach (WebPart part in parts)
            {
                if (part is Microsoft.SharePoint.WebPartPages.ListViewWebPart)
                {
                    Microsoft.SharePoint.WebPartPages.ListViewWebPart lvwp = (Microsoft.SharePoint.WebPartPages.ListViewWebPart)part;

                    // skip list web parts of other lists
                    if (string.Compare(lvwp.ListName, listIDString, true) != 0)
                        continue;

                    ListViewWebPartQueryManager manager = new ListViewWebPartQueryManager(lvwp, curList.Views[new Guid(lvwp.ViewGuid)]);

                    if (string.IsNullOrEmpty(qxml))
                    {
                        manager.RestoreQuerySchema();
                    }
                    else
                    {
                        manager.ChangeQuerySchema(qxml);
                    }
                    // Stops after the first matching part, so only one view per call is changed.
                    break;
                }
                else if (part.GetType().Name == "XsltListViewWebPart")
                {
                    // skip XSLT list views of other lists, read through reflection like the rest
                    if (string.Compare(Convert.ToString(part.GetType().GetProperty("ListName").GetValue(part, null)), listIDString, true) != 0)
                        continue;

                    XsltListViewWebPartQueryManager manager = new XsltListViewWebPartQueryManager(part, curList);

                    if (string.IsNullOrEmpty(qxml))
                    {
                        manager.RestoreQuerySchema();
                    }
                    else
                    {
                        manager.ChangeQuerySchema(qxml);
                    }
                    break;
                }
            }
        }
        #endregion


        #region protected methods
        /// <summary>
        /// Replaces the Where under the schema's Query element with the inner XML of the given
        /// query. For example, "&lt;Where&gt;&lt;Eq&gt;…&lt;/Eq&gt;&lt;/Where&gt;" places
        /// "&lt;Eq&gt;…&lt;/Eq&gt;" in a fresh Where. The document root must have a Query child,
        /// while ViewEmpty is optional.
        /// </summary>
        protected void ChangeSchemaXmlQuery(XmlDocument doc, string query)
        {
            if (string.IsNullOrEmpty(query)) return;

            string innerQuery = GetInnerQuery(query);
            // A query root with no children yields "" and leaves the schema untouched.
            if (innerQuery == "") return;

            XmlNode queryele = doc.DocumentElement.SelectSingleNode("Query");
            XmlNode whereele = queryele.SelectSingleNode("Where");

            // Any existing Where is dropped rather than combined with the new one.
            if (whereele != null) queryele.RemoveChild(whereele);

            XmlNode newWhereele = doc.CreateElement("Where");
            newWhereele.InnerXml = innerQuery;
            queryele.AppendChild(newWhereele);

            XmlNode ViewEmptyele = doc.DocumentElement.SelectSingleNode("ViewEmpty");
            if (ViewEmptyele != null)
            {
                // When the view has a ViewEmpty element, it is replaced with a red, bold "no
                // matching items" message taken from resources.
                ViewEmptyele.InnerXml = "<HTML><![CDATA[<font color='red'><b>" + ResourcesHelper.GetResourceString("NoFoundItems", "未找到符合查询条件的记录。") + "</b></font>]]></HTML>";
            }
        }

        //只取本次查询返回的Caml内嵌Where查询部分；
        private string GetInnerQuery(string q)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(q);

            return doc.DocumentElement.InnerXml;
        }
        #endregion
    }
}
