/*
 * Key-selection attribute backed by UIManager and the member name GetPopupTypeList.
 */
namespace NorneFen.UI {
    public class PopupMessageTypeAttribute : KeySelectionAttribute {
        public PopupMessageTypeAttribute() : base(typeof(UIManager), "GetPopupTypeList") {}
    }
}
