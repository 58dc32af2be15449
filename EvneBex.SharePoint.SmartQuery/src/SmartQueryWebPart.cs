/*
 * A SharePoint web part that loads a user control from a configured path. On postback it takes
 * that control's CAML expression, builds a Where query for the current list, and pushes it into
 * the list web parts in its own zone. Child controls are created during OnInit, so the loaded
 * control exists before OnLoad reads its expression. Failures while loading the control or reading
 * the expression go to RegisterError rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Web.UI;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.XPath;
using System.Web.UI.WebControls;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using EvneBex.SharePoint.CamlQuery;

namespace EvneBex.SharePoint.SmartQuery
{
    public class SmartQueryWebPart : BaseSPWebPart
    {
        /// <summary>
        /// Null when no path is set, loading fails, or the loaded control does not implement
        /// ICamlProvider.
        /// </summary>
        private ICamlProvider _CamlProvider;

        private SPList List
        {
            get
            {
                return SPContext.Current.List;
            }
        }
        private string _LayoutControlPath = "";
        public CamlExpression QueryExpression
        {
            get
            {
                this.EnsureChildControls();
                if (_CamlProvider != null)
                    return _CamlProvider.QueryExpression;
                else
                    return null;
            }
        }

        /// <summary>
        /// Stored for all users in shared scope and editable in the tool pane.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared), WebBrowsable]
        public string LayoutControlPath
        {
            get { return _LayoutControlPath; }
            set { _LayoutControlPath = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            this.EnableViewState = true;
            this.EnsureChildControls();
        }
        protected override void CreateChildControls()
        {
            try
            {
                if (!String.IsNullOrEmpty(_LayoutControlPath))
                {

                    Control control = Page.LoadControl(_LayoutControlPath);
                    _CamlProvider = control as ICamlProvider;

                    this.Controls.Add(control);
                }
                else
                {
                    // With no path configured, a tool-pane prompt is registered instead of a
                    // control.
                    RegisterShowToolPanelControl("请", "打开工具窗格", "，设置“布局控件路径（LayoutControlPath）”，如“~/_CONTROLTEMPLATES/EvneBex_ExampleQueryLayout.ascx”。");
                }
            }
            catch (Exception ex)
            {
                RegisterError(ex);
            }
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // On the first request the list views keep their default query; filtering applies only
            // after a postback.
            if (!Page.IsPostBack)
                return;


            CamlExpression camlExpression = null;
            try
            {
                camlExpression = QueryExpression;
            }
            catch (Exception ex)
            {
                RegisterError(ex);
                return;
            }
            // Null when there is no provider or no child gave an expression; the list views are
            // then left unchanged.
            if (camlExpression == null)
            {
                return;
            }
            else
            {

                string camlQuery = CamlBuilder.Where(List, camlExpression);
                SetCurrentListViewSchemaQuery(camlQuery);


            }
        }
        protected virtual void SetCurrentListViewSchemaQuery(string qxml)
        {
            if (string.IsNullOrEmpty(qxml))
                return;

            // Changes the query of the list web parts in this web part's zone, matched against the
            // current context list.
            ListWebPartQueryManager.ChangeWebPartsQuery(List, Zone.WebParts, qxml);
        }
    }
}
