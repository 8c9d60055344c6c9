using UnityEngine;

namespace NorneFen.GDK
{
    /// <summary>
    /// Manager for Item templates and instances, exposing its own data sheet under the "Item"
    /// type.
    /// </summary>
    public class ItemManager : TemplateAndInstanceManager<Item>
    {
        [DataSheet]
        public ItemDataSheet _dataSheet = new ItemDataSheet();

        /// <summary>
        /// When on, the containers (bags, equipments, exchange slots) save where their items sit
        /// as their own sub data, so an item is not saved when it only changes container.
        /// </summary>
        public bool useItemContainerAsSubData;

        /// <summary>
        /// Null when the shared manager instance is not an ItemManager.
        /// </summary>
        public static ItemManager instance { get { return TemplateAndInstanceManager<Item>.instance as ItemManager; } }

        public override string templateType { get { return "Item"; } }

        public override TemplateDataSheet<Item> dataSheet
        {
            get { return _dataSheet; }
        }
    }
}
