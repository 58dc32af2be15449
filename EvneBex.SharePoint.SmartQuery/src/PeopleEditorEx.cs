/*
 * Customizes SharePoint's PeopleEditor so its buttons are not placed beneath the entity editor.
 */
namespace EvneBex.SharePoint.SmartQuery
{
    class PeopleEditorEx : Microsoft.SharePoint.WebControls.PeopleEditor
    {
        protected override bool DefaultPlaceButtonsUnderEntityEditor
        {
            get
            {
                return false;
            }
        }
    }
}
