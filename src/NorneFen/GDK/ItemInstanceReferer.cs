using System;
using Newtonsoft.Json;

namespace NorneFen.GDK
{
    /// <summary>
    /// Reference to one item instance by its template and instance id; when the instance is not
    /// loaded yet it is requested from the server on first access.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ItemInstanceReferer : IDataContainer
    {
        [JsonProperty]
        public Guid templateId;

        [JsonProperty]
        public Guid instanceId;

        Item mItem;

        [DataObservable]
        public Item item
        {
            get
            {
                if (!mItem && instanceId != Guid.Empty && ItemManager.instance)
                    mItem = ItemManager.instance.GetOrRequestNetworkInstance(templateId, instanceId) as Item;
                return mItem;
            }
            set
            {
                mItem = value;
                templateId = value ? value.templateId : Guid.Empty;
                instanceId = value ? value.instanceId : Guid.Empty;
            }
        }

        [DataObservable]
        public bool isValid { get { return item; } }

        public ItemInstanceReferer()
        {
        }

        public ItemInstanceReferer(Item item)
        {
            this.item = item;
        }
    }
}
