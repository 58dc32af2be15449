/*
 * Query input for one SharePoint field. It hosts the field's own rendering control in New mode and
 * turns a non-empty entered value into a CAML "contains" condition on the field's internal name.
 * OnInit builds the controls, and QueryExpression calls EnsureChildControls first because the
 * rendering control exists only after that.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;


namespace EvneBex.SharePoint.SmartQuery
{
	public class QueryControlField : BaseQueryControl
	{
		public QueryControlField(SPField f)
			: base(f)
		{
		}

		public QueryControlField()
			: base()
		{

		}

		override protected void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.EnsureChildControls();
		}

		override protected void CreateChildControls()
		{
			if (ShowTitle)
			{
				this.Controls.Add(new LiteralControl(Field.Title + ": "));
			}

			// Required is turned off on the field and on the control's field, so an empty input is
			// accepted and adds no condition.
			Field.Required = false;
			_FieldRenderingControl = Field.FieldRenderingControl;
			_FieldRenderingControl.ControlMode = SPControlMode.New;
			_FieldRenderingControl.ItemContext = QueryContext;
			_FieldRenderingControl.Field.Required = false;


			this.Controls.Add(_FieldRenderingControl);
			this.ChildControlsCreated = true;
		}

		override public CamlQuery.CamlExpression QueryExpression
		{
			get
			{
				EnsureChildControls();
				object fieldValue = _FieldRenderingControl.Value;

				if (fieldValue != null)
				{
					string value = fieldValue.ToString();

					if (!String.IsNullOrEmpty(value))
					{
						CamlQuery.QueryField qf = new CamlQuery.QueryField(Field.InternalName);
						return qf.Contains(value);
					}
				}

				return null;
			}
		}

		BaseFieldControl _FieldRenderingControl = null;
	}
}
