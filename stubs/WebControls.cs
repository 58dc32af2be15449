// Stand-in for SharePoint's field and people picker controls (Microsoft.SharePoint.WebControls).
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// A field's input: a text box in New mode; Value is the text that was posted.
    /// </summary>
    public class BaseFieldControl : Control, INamingContainer
    {
        private readonly TextBox textBox = new TextBox { ID = "TextField" };

        public SPField Field { get; set; }
        public SPControlMode ControlMode { get; set; }
        public SPContext ItemContext { get; set; }

        public object Value
        {
            get
            {
                EnsureChildControls();
                return textBox.Text;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            if (ControlMode == SPControlMode.New) Controls.Add(textBox);
        }
    }

    /// <summary>
    /// A people picker reduced to the one member the solution overrides.
    /// </summary>
    public class PeopleEditor : WebControl
    {
        protected virtual bool DefaultPlaceButtonsUnderEntityEditor
        {
            get { return true; }
        }
    }
}
