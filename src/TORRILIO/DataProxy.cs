/*
 * Exposes game state to data-bound observers: most observable properties read through to D on
 * every get, while the dialog flags keep their own backing fields and pass each change to
 * CheckUpdateData along with the property's own name. The show, hide and toggle methods all write
 * through the shared instance rather than this object. The bar editor methods first ask the
 * tutorial manager whether the change is allowed. The current scene has no setter, so LateUpdate
 * compares it with a cached copy once per frame.
 */
using UnityEngine;

using NorneFen;

namespace TORRILIO
{
    public class DataProxy : NorneFen.DataProxy
    {
        /// <summary>
        /// Hides the base singleton accessor; the as-cast yields null when the registered base
        /// instance is not this derived type.
        /// </summary>
        public static new DataProxy instance { get { return NorneFen.ManagerBase<NorneFen.DataProxy>.instance as DataProxy; } }

        public new GameLogic gameLogic { get { return D.gameLogic; } }

        [NorneFen.DataObservable]
        public Scene currentScene { get { return D.currentScene; } }

        [NorneFen.DataObservable]
        public NorneFen.LoginUser selfLoginUser { get { return D.selfLoginUser; } }

        [NorneFen.DataObservable]
        public Character selfCharacter { get { return D.selfCharacter; } }

        [NorneFen.DataObservable]
        public PlayerController selfController { get { return D.selfController; } }

        [NorneFen.DataObservable]
        public Player selfPlayer { get { return D.selfPlayer; } }

        [NorneFen.DataObservable]
        public Actor selfActor { get { return D.selfActor; } }

        [NorneFen.DataObservable]
        public CharacterActor targetActor { get { return D.selfController ? D.selfController.targetActor : null; } }

        [NorneFen.DataObservable]
        public Vector3 selfPosition { get { return D.selfCharacter ? D.selfCharacter.position : Vector3.zero; } }

        protected Scene mCurrentScene;

        protected Vector3 mSelfPosition;

        #region UI Dialogs

        [NorneFen.DataObservable]
        public bool showUI
        {
            get { return mShowUI; }
            // The string repeats the property name; keep the two in step when renaming, as with
            // every flag below.
            set { this.CheckUpdateData("showUI", ref mShowUI, value); }
        }
        /// <summary>
        /// UI and water start shown; the other dialog flags default to false.
        /// </summary>
        protected bool mShowUI = true;

        [NorneFen.DataObservable]
        public bool showWater
        {
            get { return mShowWater; }
            set { this.CheckUpdateData("showWater", ref mShowWater, value); }
        }
        protected bool mShowWater = true;

        [NorneFen.DataObservable]
        public bool showBarEditor
        {
            get { return mShowBarEditor; }
            set { this.CheckUpdateData("showBarEditor", ref mShowBarEditor, value); }
        }
        protected bool mShowBarEditor;

        public void ShowBarEditor()
        {
            // With no tutorial manager the editor opens unconditionally; with one, a false
            // CheckOpenBarEditor silently drops the request.
            if (TutorialManager.instance && !TutorialManager.instance.CheckOpenBarEditor())
                return;

            instance.showBarEditor = true;
        }

        public void HideBarEditor()
        {
            // Same gate for closing, so an active tutorial can keep the editor open by refusing
            // here.
            if (TutorialManager.instance && !TutorialManager.instance.CheckCloseBarEditor())
                return;

            instance.showBarEditor = false;
        }

        [NorneFen.DataObservable]
        public bool showPortalButtons
        {
            get { return mShowPortalButtons; }
            set { this.CheckUpdateData("showPortalButtons", ref mShowPortalButtons, value); }
        }
        protected bool mShowPortalButtons;

        public void TogglePortalButtons()
        {
            instance.showPortalButtons = !instance.showPortalButtons;
        }

        public void ShowPortalButtons()
        {
            instance.showPortalButtons = true;
        }

        public void HidePortalButtons()
        {
            instance.showPortalButtons = false;
        }

        [NorneFen.DataObservable]
        public bool showDungeonShopButtons
        {
            get { return mShowDungeonShopButtons; }
            set { this.CheckUpdateData("showDungeonShopButtons", ref mShowDungeonShopButtons, value); }
        }
        protected bool mShowDungeonShopButtons;

        public void ToggleDungeonShopButtons()
        {
            instance.showDungeonShopButtons = !instance.showDungeonShopButtons;
        }

        public void ShowDungeonShopButtons()
        {
            instance.showDungeonShopButtons = true;
        }

        public void HideDungeonShopButtons()
        {
            instance.showDungeonShopButtons = false;
        }
        #endregion

        protected virtual void DebugProxy()
        {

        }

        protected virtual void LateUpdate()
        {
            // mCurrentScene exists only as the last scene seen here; the equality result, the
            // cache field and the fresh scene are handed over together once per frame, after
            // Update.
            this.CheckUpdateData("currentScene", mCurrentScene == currentScene, ref mCurrentScene, currentScene);
        }
    }
}
