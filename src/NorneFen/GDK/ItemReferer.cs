using System;
using Newtonsoft.Json;

namespace NorneFen.GDK
{
    /// <summary>
    /// Reference to an item template by id, with a count; the id is kept as a string and exposed
    /// as a Guid.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ItemReferer : IDataContainer
    {
        [Template(typeof(Item))]
        public string templateId;

        [JSONData, DataObservable, JsonProperty]
        public int itemCount;

        [JSONData, JsonProperty]
        public Guid templateGuid
        {
            // An empty or null id reads as Guid.Empty; a non-empty string that is not a Guid
            // throws here.
            get
            { return string.IsNullOrEmpty(templateId) ? Guid.Empty : new Guid(templateId); }
            // Guid.Empty is stored as an empty string, so it reads back as Guid.Empty.
            set
            { templateId = value == Guid.Empty ? string.Empty : value.ToString(); }
        }

        Item mItem;

        /// <summary>
        /// The template item; refetched whenever templateGuid no longer matches the cached one.
        /// </summary>
        [DataObservable]
        public Item item
        {
            get
            {
                var guid = templateGuid;
                if (guid == Guid.Empty)
                    mItem = null;
                else if (!mItem || mItem.templateId != guid)
                    mItem = ItemManager.instance ? ItemManager.instance.GetTemplate(guid) : null;

                return mItem;
            }
        }

        /// <summary>
        /// Relies on the Unity object truth test, so a missing template reads as invalid.
        /// </summary>
        [DataObservable]
        public bool isValid { get { return item; } }

        public ItemReferer()
        {
        }

        public ItemReferer(Guid templateId, int itemCount)
        {
            templateGuid = templateId;
            this.itemCount = itemCount;
        }

        /// <summary>
        /// A new instance of the template with a new id and this count, set up; null when the
        /// template can't be made.
        /// </summary>
        public Item CreateItemInstance()
        {
            if (!isValid)
                return null;

            var instance = ItemManager.instance.CreateInstance(templateGuid, Guid.NewGuid());
            if (!instance)
                return null;

            instance.itemCount = itemCount;
            instance.SetupItem();
            return instance;
        }

        public void CopyFrom(ItemReferer source)
        {
            // A null source clears both fields instead of throwing.
            templateId = source != null ? source.templateId : string.Empty;
            itemCount = source != null ? source.itemCount : 0;
        }

        public void Clear()
        {
            templateGuid = Guid.Empty;
            itemCount = 0;
            // Drops the cached item so a pooled instance that is reused does not keep the old
            // template.
            mItem = null;
        }
    }
}
