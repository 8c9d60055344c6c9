/*
 * Displays one named slot of an equipment container and reports clicks on it. The slot registers a
 * change delegate for equipSlot in Start and again whenever itemEquipments is reassigned. Each
 * change stores the new item and calls RefreshSlot. RefreshSlot publishes the item, creates a
 * UIItem template the first time one is needed, and mirrors the item and selection into it.
 * candidateItem lets a caller ask, through isCandidateEquippable, whether another item could go
 * into this slot. Clicks on the slot, pointer clicks and clicks on the inner template all raise
 * onClickSlot with this slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NorneFen.UI;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIEquipSlot")]
    public class UIEquipSlot : DataContainer, IPointerClickHandler, IPointerDownHandler
    {
        /// <summary>
        /// Stored as ObjectContainerBase_M for serialization and cast to IItemEquipments on every
        /// read.
        /// </summary>
        [SerializeField] private ObjectContainerBase_M   _itemEquipments = null;

        [HideInInspector] public string         equipSlot;
                          public string         uiTemplateType      = string.Empty;

        public EventDelegates1<UIEquipSlot>     onClickSlot     = new EventDelegates1<UIEquipSlot>();

        private Item                            mItem;
        public Transform                        uiItemTransform;
        private UIItem                          mUiItem;
        private Item                            mCandidateItem;

        public IItemEquipments      itemEquipments
        {
            get {return _itemEquipments as IItemEquipments;}
            set
            {
                if (itemEquipments == value)
                return;

                IItemEquipments oldEquipments   = itemEquipments;
                // The 'as' cast stores null for any IItemEquipments that is not an
                // ObjectContainerBase_M.
                _itemEquipments                 = value as ObjectContainerBase_M;
                // Moves the slot delegate from the old container to the new one.
                OnChangeEquipments(oldEquipments);
            }
        }

        [DataObservable] public Item                itemInstance               {get {return mItem;}}
        public UIItem                               uiItem                      {get {return mUiItem;}}
        public Item                                 candidateItem
        {
            get {return mCandidateItem;}
            set
            {
                // Only on an actual change is the derived isCandidateEquippable flag re-published.
                if (this.CheckUpdateData(string.Empty, ref mCandidateItem, value))
                    this.UpdateData("isCandidateEquippable", isCandidateEquippable);
            }
        }

        [DataObservable] public bool                isCandidateEquippable
        {
            get
            {
                // False with no container or no candidate, or when the candidate is already the
                // item in this slot.
                return (itemEquipments != null && candidateItem && candidateItem != itemInstance
                            && itemEquipments.IsEquippable(equipSlot, candidateItem));
            }
        }

        private bool    mIsSelected;
        [DataObservable] public bool                isSelected
        {
            get {return mIsSelected;}
            set
            {
                // The template is told only when the value really changed.
                if (this.CheckUpdateData("isSelected", ref mIsSelected, value) && uiItem)
                        uiItem.isSelected = value;
            }
        }

        /********************** event handlers **********************/
        protected virtual void Start()
        {
            // Registers only when both a container and a slot name exist.
            if (itemEquipments != null && !string.IsNullOrEmpty(equipSlot))
                itemEquipments.RegisterDelegate(equipSlot, OnChangeEquipment);
        }

        protected virtual void OnDestroy()
        {
            if (itemEquipments != null && !string.IsNullOrEmpty(equipSlot))
                itemEquipments.UnregisterDelegate(equipSlot, OnChangeEquipment);
            // Besides destroying the template, ClearSlot nulls itemEquipments, which unregisters
            // the delegate through OnChangeEquipments.
            ClearSlot(true);
        }

        public virtual void ClearSlot(bool isDestroying)
        {
            if (mUiItem)
            {
                ObjectCacheManager.Destroy(mUiItem.gameObject);
                mUiItem = null;
            }
            // This removes every listener, including ones added by other objects.
            onClickSlot.Clear();

            itemEquipments  = null;
        }

        /*********************** public methods ***********************/
        public virtual void OnClickSlot()
        {
            onClickSlot.Invoke(this);
        }

        public virtual void RefreshSlot()
        {
            this.UpdateData("itemInstance", itemInstance);
            // An empty slot cannot stay selected.
            if (!itemInstance)
                isSelected  = false;

            if (!mUiItem && !string.IsNullOrEmpty(uiTemplateType))
            {
                // The template is created once and reused by later refreshes; its clicks are
                // forwarded to onClickSlot.
                mUiItem     = UIManager.instance.InstantiateUiTemplate<UIItem>(uiTemplateType, uiItemTransform ? uiItemTransform : transform);
                mUiItem.onClickTemplate.Add(OnClickTemplate);
            }

            if (mUiItem)
            {
                mUiItem.item    = itemInstance;
                mUiItem.isSelected  = isSelected;
            }
        }

        /********************** private methods **********************/
        protected virtual void OnChangeEquipments(IItemEquipments oldEquipments)
        {
            // With no slot name, nothing is registered or unregistered.
            if (!string.IsNullOrEmpty(equipSlot))
            {
                if (oldEquipments != null)  oldEquipments.UnregisterDelegate(equipSlot, OnChangeEquipment);
                if (itemEquipments != null) itemEquipments.RegisterDelegate(equipSlot, OnChangeEquipment);
            }
        }

        private void OnChangeEquipment(string equipSlot, Item oldItem, Item newItem)
        {
            if (AppManager.debugMode)
                LogMon.Log("UIEquipSlot.OnChangeEquipment() : equipSlot (" + equipSlot + "), oldItem (" + (oldItem ? oldItem.debugInfo : string.Empty)
                            + "), newItem (" + (newItem ? newItem.debugInfo : string.Empty) +")");

            // mItem changes only here, from the container's notification.
            mItem       = newItem;
            RefreshSlot();
        }

        protected virtual void OnClickTemplate(UITemplateRef uiItem)
        {
            onClickSlot.Invoke(this);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Pointer down makes this slot the EventSystem's selected object.
            if (isActiveAndEnabled && EventSystem.current)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            onClickSlot.Invoke(this);
        }
    }
}
