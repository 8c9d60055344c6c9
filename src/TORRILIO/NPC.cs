/*
 * Lets an NPC be placed into a structure's NPCSlot and upgraded level by level on a timer. Upgrade
 * starts a fresh upgradeTimer, and OnCompleteUpgrade raises upgradeLevel. The level setter stores
 * the new level only after upgradeDuration, through the ProcessUpgrade coroutine, while Cancel
 * drops the timer and FinishNow completes it. NPC.npcSlot and NPCSlot.npc mirror each other: each
 * change reparents the NPC and loads or unloads it, and the slot registers or unregisters the NPC
 * with D.selfPlayer. UINPCMenu keeps one static instance that shows the menu of a clicked slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
    public class NPC : Character, IUpgradable
    {
        /// <summary>
        /// Byte keys used by the NetworkData attributes on upgradeLevel and upgradeTimer.
        /// </summary>
        public enum NetworkData
        {
            UpgradeLevel = 121,
            UpgradeTimer = 122,
        };

        public           float              upgradeDuration;

        /// <summary>
        /// Upgrade time per level, read at the current level by upgradeTime.
        /// </summary>
        [SerializeField] private List<float> _upgradeTimes          = new List<float>();
        [SerializeField] private int         _maxUpgradeLevel       = 1;

        [NetworkData((byte)NetworkData.UpgradeLevel, false)]
        public virtual int                  upgradeLevel
        {
            get { return mUpgradeLevel; }
            // Setting the level does not change the getter right away. It records the pending
            // level and restarts ProcessUpgrade, so reads return the old level until
            // upgradeDuration elapses. Setting the already stored level does nothing, even when a
            // different level is pending.
            set
            {
                if (mUpgradeLevel == value)
                {
                    return;
                }

                // StopCoroutine by name stops coroutines that were started by name, as the call
                // below is, so only the newest pending level gets stored.
                StopCoroutine("ProcessUpgrade");
                mPendingUpgradeLevel = value;
                StartCoroutine("ProcessUpgrade", value);

                // Marked dirty as soon as the level is requested, before ProcessUpgrade applies
                // it.
                this.MakeDirty();
            }
        }
        private          int                mUpgradeLevel           = 1;
        // Level waiting in ProcessUpgrade to be stored, or -1 when none is pending.
        private          int                mPendingUpgradeLevel    = -1;

        public virtual  int                 maxUpgradeLevel         { get { return _maxUpgradeLevel; } }

        public          float               upgradeTime             { get { return GetUpgradeTime(upgradeLevel); } }

        [DataObservable]
        public virtual  bool                isUpgradable            { get { return !isUpgrading && upgradeLevel > 0 && upgradeLevel < maxUpgradeLevel; } }

        [NetworkData((byte)NetworkData.UpgradeTimer, true)]
        [DataObservable]
        public        Timer                 upgradeTimer            = new Timer("Upgrade");

        /// <summary>
        /// Cancel and FinishNow set upgradeTimer to null, which this check treats as not upgrading.
        /// </summary>
        public virtual  bool                isUpgrading             { get { return upgradeTimer != null && upgradeTimer.isActive; } }

        public virtual float                GetUpgradeTime(int level)
        {
            // Levels below 0, past the end of _upgradeTimes or above maxUpgradeLevel give 0.
            // Example: with three times and a max of 5, level 3 returns 0.
            if (level < 0 || level >= _upgradeTimes.Count || level > maxUpgradeLevel)
            {
                return 0;
            }

            return _upgradeTimes[level];
        }

        /// <summary>
        /// The new level takes effect after upgradeDuration; a later level change stops this and
        /// starts its own.
        /// </summary>
        protected virtual IEnumerator       ProcessUpgrade(int level)
        {
            yield return new WaitForSeconds(upgradeDuration);

            mUpgradeLevel = level;
            // Pending is reset to -1 only once the level is stored, so OnCompleteUpgrade counts
            // from the pending level until then.
            mPendingUpgradeLevel = -1;
            this.UpdateData("upgradeLevel", upgradeLevel);
            this.UpdateData("isUpgradable", isUpgradable);
        }

        /// <summary>
        /// The upgrade timer counts 1 down to 0 over the current level's upgrade time, as a
        /// structure's does; its completion raises the level.
        /// </summary>
        public override void                SetTimer(Timer timer)
        {
            // A zero time starts the timer at its end value 0 with a positive rate; otherwise the
            // rate spreads 1 over the time. Example: 40 seconds gives -0.025 per second.
            float time = upgradeTime;
            timer.endValue = 0;
            timer.startValue = time == 0f ? 0 : 1;
            timer.valuePerSecond = time == 0f ? 1 : -1f / time;
            timer.onComplete.Add(OnCompleteUpgrade);
        }

        void                                OnCompleteUpgrade(Timer timer)
        {
            // The identity check ignores completions of timers that are no longer upgradeTimer,
            // such as one dropped by Cancel. Counting from the pending level lets a completion
            // that arrives before ProcessUpgrade finishes step past that level: pending 2 gives 3,
            // not 2 again.
            if (timer == upgradeTimer)
                upgradeLevel = (mPendingUpgradeLevel >= 0 ? mPendingUpgradeLevel : mUpgradeLevel) + 1;
            this.UpdateData("isUpgrading", isUpgrading);
        }

        [DataFunction]
        public virtual bool                 Upgrade()
        {
            if (!isUpgradable)
            {
                return false;
            }

            // Each upgrade gets a new Timer rather than reusing the old one, so completions of an
            // older timer fail the identity check in OnCompleteUpgrade.
            Timer timer = new Timer("Upgrade");
            upgradeTimer = timer;
            timer.Setup(this);
            timer.isActive = true;
            this.UpdateData("isUpgrading", isUpgrading);

            this.MakeDirty();

            return true;
        }

        /// <summary>
        /// Always reports true; the setter still forwards the value to the base.
        /// </summary>
        public override bool                isNPC
        {
            get
            {
                return true;
            }

            set
            {
                base.isNPC = value;
            }
        }

        [DataObservable]
        public                   NPCSlot    npcSlot
        {
            get { return mNPCSlot; }
            // The field is assigned before either slot is touched, so when the new slot's npc
            // setter assigns npcSlot back, the equality check returns early and the mutual
            // assignment stops after one round. The old slot is cleared only if it still points to
            // this NPC.
            set
            {
                if (mNPCSlot == value)
                {
                    return;
                }

                NPCSlot oldSlot = mNPCSlot;
                mNPCSlot = value;

                if (oldSlot && oldSlot.npc == this)
                {
                    oldSlot.npc = null;
                }

                if (npcSlot)
                {
                    npcSlot.npc = this;
                }

                this.UpdateData("npcSlot", npcSlot);

                // Reparenting runs on every change, including a change to null.
                OnChangeParent();
            }
        }
        private                  NPCSlot    mNPCSlot;

        public                   ItemNPC    npcItem
        {
            get { return mNPCItem; }
            // Only reparents; OnChangeParent gives npcSlot priority, so setting the item while the
            // NPC is slotted leaves it under the slot.
            set
            {
                if (mNPCItem == value)
                {
                    return;
                }

                mNPCItem = value;

                OnChangeParent();
            }
        }
        ItemNPC                             mNPCItem;
        
        /// <summary>
        /// An NPC can be swapped out only while no upgrade is running and it has no craft item
        /// slots.
        /// </summary>
        [DataObservable]        public  bool                    isChangeable            { get { return !isUpgrading && craftItemSlots.slotCount == 0; } }

        [DataObservable]        public  virtual bool            isCancellable           { get { return isUpgrading; } }

        [DataObservable]        public  virtual bool            canCraftItem            { get { return !isUpgrading && craftItemSlots && craftItemSlots.itemExchange; } }

        /// <summary>
        /// Picks the parent by priority: slot, then item, then CharacterManager. Only a slotted NPC
        /// is loaded, and the other two cases unload it. The local transform is reset each time so
        /// the NPC sits exactly on its parent.
        /// </summary>
        protected virtual void              OnChangeParent()
        {
            if (npcSlot)
            {
                transform.SetParent(npcSlot.transform);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.localScale    = Vector3.one;

                Load();
            }
            else if (npcItem)
            {
                transform.SetParent(npcItem.transform);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.localScale    = Vector3.one;

                Unload();
            }
            else
            {
                transform.SetParent(CharacterManager.instance.transform);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.localScale    = Vector3.one;

                Unload();
            }
        }

        [DataFunction]
        public virtual void                 Cancel()
        {
            if (!isCancellable)
            {
                return;
            }

            // Dropping the timer reference makes isUpgrading false and leaves the level untouched.
            upgradeTimer = null;
            this.UpdateData("isUpgrading", isUpgrading);

            this.MakeDirty();
        }

        [DataFunction]
        public void                         FinishNow()
        {
            if (!isUpgrading)
            {
                return;
            }

            upgradeTimer.Complete();
            // The reference is cleared only after Complete, so any OnCompleteUpgrade call made
            // during Complete still finds timer == upgradeTimer and raises the level.
            upgradeTimer = null;

            this.MakeDirty();
        }

        [DataFunction]
        public void                         CraftItem()
        {
            // Opens the CraftItem dialog on this NPC's craft item slots; does nothing without
            // slots or an item exchange.
            if (!craftItemSlots || !craftItemSlots.itemExchange)
            {
                return;
            }

            UIDlgCraftItem dlgCraftItem = DialogManager.instance.OpenDialog<UIDlgCraftItem>("CraftItem");
            dlgCraftItem.itemExchangeSlots = craftItemSlots;
        }
    }

    /// <summary>
    /// Holds the slot whose menu is shown, published through UpdateData for data binding.
    /// </summary>
    public class NPCMenu : MenuComponent
    {
        [DataObservable]
        public      NPCSlot     npcSlot
        {
            get { return mNPCSlot; }
            set
            {
                if (mNPCSlot == value)
                {
                    return;
                }

                mNPCSlot = value;

                this.UpdateData("npcSlot", npcSlot);
            }
        }
        private     NPCSlot     mNPCSlot;
    }

    public class NPCSlot : DataContainer
    {
        [NonSerialized]
        public      Structure       structure;

        [DataObservable]    public  NPC             npc
        {
            get { return mNPC; }
            // Mirrors NPC.npcSlot. The field is set first, so the NPC's setter assigning this slot
            // back returns early. The old NPC is detached only if it still points here, and
            // OnChangeNPC runs last with the old NPC.
            set
            {
                if (mNPC == value)
                {
                    return;
                }

                
                NPC oldNPC = mNPC;
                mNPC = value;

                if (oldNPC && oldNPC.npcSlot == this)
                {
                    oldNPC.npcSlot = null;
                }

                if (npc)
                {
                    npc.npcSlot = this;
                }

                this.UpdateData("npc", npc);

                OnChangeNPC(oldNPC);
            }
        }
        private                     NPC                 mNPC;

        public                      NPCMenu             npcMenu;

        /// <summary>
        /// An empty slot is always selectable; an occupied one follows its NPC's isChangeable.
        /// </summary>
        [DataObservable]    public  bool                isSelectable            { get { return npc ? npc.isChangeable : true; } }

        [DataFunction]
        public void OnClickSlot()
        {
            // Needs both a menu on this slot and a live UINPCMenu instance; otherwise the click
            // does nothing.
            if (npcMenu && UINPCMenu.instance)
            {
                UINPCMenu.instance.ShowMenu(this);
            }
        }

        [DataFunction]
        public void SelectNPC()
        {
            UIDlgSelectCharacter dlg = DialogManager.instance.OpenDialog<UIDlgSelectCharacter>("SelectNPC");
            // Single selection with toggling off; OnSelectNPC receives the choice.
            dlg.onSelection.Add(OnSelectNPC);
            dlg.multiSelection = false;
            dlg.toggleSelection = false;

            // The list is reused across calls and cleared here; each ItemNPC found gets its NPC
            // instance made before it is offered in the dialog.
            mTempNPCList.Clear();

            D.selfCharacter.itemInventory.FindItems(System.Guid.Empty, mTempNPCList);
            for (int i = 0 ; i < mTempNPCList.Count ; i++)
            {
                ItemNPC itemNPC = mTempNPCList[i];

                itemNPC.MakeNPCInstance();
                dlg.AddCharacter(itemNPC.npcInstance);
            }
        }
        
        private List<ItemNPC>               mTempNPCList = new List<ItemNPC>();

        private void                        OnSelectNPC(UIDlgSelectCharacter dialog)
        {
            dialog.CloseDialog();

            // Takes the first selection; an empty selection or a non-NPC character sets npc to
            // null, which empties the slot.
            npc = dialog.selectedCharacterList.Count > 0 ? dialog.selectedCharacterList[0] as NPC : null;
        }

        /// <summary>
        /// Keeps D.selfPlayer's NPC registration in step with the slot: removes the old NPC, adds
        /// the new one, then marks the owning structure dirty.
        /// </summary>
        protected virtual void              OnChangeNPC(NPC oldNPC)
        {
            if (oldNPC)
                D.selfPlayer.RemoveNPC(oldNPC);
            if (npc)
                D.selfPlayer.AddNPC(npc);

            if (structure)
            {
                structure.MakeDirty();
            }
        }
    }

    public class UINPCMenu : UIMenu
    {
        [DataObservable]
        public      NPCSlot                 npcSlot
        {
            get { return mNPCSlot; }
            set
            {
                if (mNPCSlot == value)
                {
                    return;
                }

                mNPCSlot = value;

                this.UpdateData("npcSlot", npcSlot);
            }
        }
        private     NPCSlot                 mNPCSlot;

        private static UINPCMenu            mInstance;

        /// <summary>
        /// Set by the most recent Awake, so with several menus only the last one awakened is
        /// reachable.
        /// </summary>
        public static UINPCMenu             instance { get { return mInstance; } }

        protected override void             Awake()
        {
            // The instance is assigned before base.Awake runs.
            mInstance = this;
            base.Awake();
        }

        protected override void             Update()
        {
            base.Update();
        }

        /// <summary>
        /// Clears any structure selection first. A non-null slot is also pushed into its own
        /// npcMenu before that menu is shown; a null slot hides the menu.
        /// </summary>
        public               void           ShowMenu(NPCSlot npcSlot)
        {
            StructureManager.instance.ClearSelection();

            this.npcSlot = npcSlot;

            if (npcSlot)
            {
                npcSlot.npcMenu.npcSlot = npcSlot;
                ShowMenu(npcSlot.npcMenu);
            }
            else
            {
                HideMenu();
            }
        }
    }
}
