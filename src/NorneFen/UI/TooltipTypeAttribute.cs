/*
 * Key-selection attribute backed by UIManager and the member name GetTooltipList.
 */
namespace NorneFen.UI {
    public class TooltipTypeAttribute : KeySelectionAttribute {
        public TooltipTypeAttribute() : base(typeof(UIManager), "GetTooltipList") {}
    }
}
