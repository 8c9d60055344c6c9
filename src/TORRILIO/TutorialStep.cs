/*
 * A base class for scripted tutorial steps that drives the tutorial dialog through coroutines.
 * ProcessTutorial() runs the subclass's _ProcessTutorial, logs an analytics event and then sets
 * isComplete, whose setter saves the data. The prefixed ProcessTutorial walks numbered
 * localization keys and passes each to ProcessTutorialKey. ProcessTutorialKey reads optional
 * sub-keys of that key to open the dialog, highlight input objects, wait for the player and run
 * hooks. The hooks are virtual methods that dispatch on string names, so subclasses can add cases.
 * speaker, layoutName and the opening and closing flags are static, so they are shared by every
 * step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Analytics;
using NorneFen.Network;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// OptIn serialization writes only members marked JsonProperty: isSkip, and the completion
	/// state through the isComplete property rather than the _isComplete field.
	/// </summary>
	[Serializable]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
	public abstract class TutorialStep : LoginUserDataBase, IKeySelection
	{
		protected TutorialStep()
		{
		}

		/// <summary>
		/// The storage key is derived from the step name; for example, a tutorialName of "Boss"
		/// gives "Tutorial_Boss".
		/// </summary>
		public override string KEY
		{
			get { return "Tutorial_" + tutorialName; }
		}

		public override LoginUser loginUser
		{
			// This is null while there is no self player.
			get { return D.selfPlayer ? D.selfPlayer.loginUser : null; }
		}

		public string selectionKey
		{
			get { return tutorialName; }
		}

		public object selectionValue
		{
			get { return tutorialName; }
		}

		/// <summary>
		/// ProcessTutorial sets this to the key being shown, such as "Tutorial/Boss/03".
		/// </summary>
		public string currentDescription { get; private set; }
		public int currentNumber { get; private set; }

		/// <summary>
		/// A subclass sets this before it runs its steps; it is copied to the dialog only when it
		/// is non-empty.
		/// </summary>
		public static string speaker;
		/// <summary>
		/// Every Process helper overwrites this. A "/Layout" sub-key also overwrites it, so that
		/// layout stays in effect for the keys that follow.
		/// </summary>
		public static string layoutName;

		public string tutorialName;
		[Newtonsoft.Json.JsonProperty]
		public bool isSkip;
		public bool _isComplete;

		[Newtonsoft.Json.JsonProperty]
		public bool isComplete
		{
			get { return this._isComplete; }
			// The setter returns early when the value is unchanged, so setting true twice saves
			// only once.
			set
			{
				if (this.isComplete == value)
					return;

				this._isComplete = value;
				SaveData(true);
			}
		}

		protected static UIDlgTutorial dialog
		{
			get { return UIDlgTutorial.instance; }
		}

		protected static UIDlgItemShop shop
		{
			get { return UIDlgItemShop.instance; }
		}

		protected static UIDlgItemInventory inventory
		{
			get { return UIDlgItemInventory.instance; }
		}

		protected static UIDlgBuyItem buyItem
		{
			get { return UIDlgBuyItem.instance; }
		}

		protected static UIDlgSelectScene selectScene
		{
			get { return UIDlgSelectScene.instance; }
		}

		/// <summary>
		/// The default ends at once, so a "/CustomWait" name with no override skips the wait for
		/// input entirely.
		/// </summary>
		protected virtual IEnumerator _ProcessCustomWait(string waitName)
		{
			yield break;
		}

		public virtual void OnRewarded(Item item)
		{
		}

		/// <summary>
		/// Writing the fields directly avoids the isComplete setter, so a reset does not call
		/// SaveData.
		/// </summary>
		public virtual void Reset()
		{
			this.isSkip = false;
			this._isComplete = false;
		}

		public virtual void Release()
		{
			// This removes the "Tutorial" time scale that a step may have set, for example to 0 to
			// freeze time.
			TimerManager.RemoveTimeScale("Tutorial");
		}

		/// <summary>
		/// Only completion is checked here; the scene argument is available to overrides.
		/// </summary>
		public virtual bool IsProperTutorial(Scene scene)
		{
			if (isComplete)
				return false;

			return true;
		}

		public delegate void DialogDelegate<T>(T dlg) where T : DialogBase;

		/// <summary>
		/// Closes the tutorial dialog, waits for TutorialManager to quit with a reason built from
		/// dialogName, opens the dialog by name and then lets the callback configure it.
		/// </summary>
		public IEnumerator ProcessOpenDialog<T>(string dialogName, DialogDelegate<T> dele = null) where T : DialogBase
		{
			bool showDialog = dialog ? dialog.showDialog : true;
			bool showNextButton = dialog ? dialog.showNextButton : true;

			yield return ProcessCloseDialog();
			yield return TutorialManager.instance.ProcessQuit("OpenDialog." + dialogName);

			// Stops here when the app is no longer playing or no DialogManager exists, so the
			// callback never runs.
			if (!AppManager.IsPlaying || !DialogManager.instance)
			{
				LogMon.LogError("TutorialStep.ProcessOpenDialog() error : App is not normal !!!");
				yield break;
			}

			T dlg = DialogManager.instance.OpenDialog<T>(dialogName);

			if (dele != null)
				dele(dlg);

			yield return null;
		}

		/// <summary>
		/// Opens the inventory only when it is not already open. huntingBag wins over itemInventory
		/// when both are true.
		/// </summary>
		public IEnumerator ProcessOpenInventory(bool huntingBag, bool itemInventory, string layoutName, bool showDialog, bool showNextButton)
		{
			TutorialStep.layoutName = layoutName;

			if (!inventory)
			{
				yield return ProcessOpenDialog<UIDlgItemInventory>("Inventory", (dlg) =>
				{
					dlg.character = D.selfCharacter;

					if (huntingBag)
						dlg.OnClickHuntingBag();
					else if (itemInventory)
						dlg.OnClickItemInventory();
				});
			}

			// Waits frame by frame until the bag list reports that it is initialized, so code that
			// runs after this coroutine sees a populated bag.
			while (!inventory.uiItemBag.listInitialized)
				yield return null;
		}

		public IEnumerator ProcessItemDetail(Item item, string layoutName, bool showDialog, bool showNextButton)
		{
			TutorialStep.layoutName = layoutName;

			yield return ProcessCloseDialog();
			yield return TutorialManager.instance.ProcessQuit("ProcessItemDetail");

			if (!AppManager.IsPlaying)
				yield break;

			// This needs the inventory dialog to be open already.
			UIDlgItemDetail itemDetail = inventory.OpenItemDetail(item);
			yield return null;
		}

		public IEnumerator ProcessOpenBuyItem(Item item, string layoutName, bool showDialog, bool showNextButton)
		{
			TutorialStep.layoutName = layoutName;

			yield return TutorialManager.instance.ProcessQuit("ProcessOpenBuyItem");

			if (!AppManager.IsPlaying)
				yield break;

			// Opens the buy dialog only when it is not already shown, and passes it the item's
			// price.
			if (!buyItem)
			{
				yield return ProcessOpenDialog<UIDlgBuyItem>("BuyItem", (dlg) =>
				{
					dlg.itemPrice = item.price;
				});
			}
		}

		/// <summary>
		/// Both flags are static and are only logged when set. They do not block an overlapping
		/// open or close.
		/// </summary>
		static bool mIsClosingDialog;
		static bool mIsOpeningDialog;

		/// <summary>
		/// Opens the tutorial dialog or reuses it. The text stays hidden until a gap of
		/// dialogGapTime has passed, and then the background, the dialog and the description are
		/// revealed.
		/// </summary>
		public IEnumerator ProcessOpenDialog(string layoutName, string description, bool showDialog, bool showNextButton, bool clearObjects)
		{
			if (mIsClosingDialog || mIsOpeningDialog)
				LogMon.LogError("TutorialStep.ProcessOpenDialog() error : closing(" + mIsClosingDialog + ")/opening(" + mIsOpeningDialog + ")");

			yield return TutorialManager.instance.ProcessQuit("ProcessOpenDialog");

			if (!AppManager.IsPlaying)
				yield break;

			mIsOpeningDialog = true;
			TutorialStep.layoutName = layoutName;

			bool justOpened = false;

			// A new dialog starts with its text box hidden and fades its back color in. justOpened
			// makes the coroutine wait for that fade before the gap.
			if (!UIDlgTutorial.instance)
			{
				justOpened = true;

				DialogManager.instance._OpenDialog("Tutorial");
				dialog.showDialog = false;
				dialog.FadeBackColor(true, TutorialManager.instance.dialogFadeTime);
			}

			// The old text is cleared first so it does not show with the new layout during the
			// gap.
			dialog.description = string.Empty;

			if (!string.IsNullOrEmpty(TutorialStep.speaker))
				dialog.speaker = TutorialStep.speaker;

			dialog.layoutName = layoutName;
			dialog.showNextButton = showNextButton;

			if (clearObjects)
				dialog.ClearObjects();

			if (justOpened)
			{
				while (dialog.isFading)
					yield return null;
			}

			yield return UnityUtil.WaitForSeconds(TutorialManager.instance.dialogGapTime, true);

			dialog.showBackground = true;
			dialog.showDialog = showDialog;
			dialog.description = description;

			mIsOpeningDialog = false;
		}

		/// <summary>
		/// The close sequence is: a gap, then clear objects, hide and fade out, close, wait until
		/// the instance is gone, and a second gap. With no dialog it returns after the first gap
		/// without touching the flags.
		/// </summary>
		public static IEnumerator ProcessCloseDialog()
		{
			if (mIsClosingDialog || mIsOpeningDialog)
				LogMon.LogError("TutorialStep.ProcessCloseDialog() error : closing(" + mIsClosingDialog + ")/opening(" + mIsOpeningDialog + ")");

			yield return UnityUtil.WaitForSeconds(TutorialManager.instance.dialogGapTime, true);

			if (!dialog)
				yield break;

			mIsClosingDialog = true;

			dialog.ClearObjects();
			dialog.showDialog = false;
			dialog.FadeBackColor(false, TutorialManager.instance.dialogFadeTime);

			while (dialog.isFading)
				yield return null;

			if (UIDlgTutorial.instance)
				UIDlgTutorial.instance.CloseDialog();

			// Waiting until the instance is null means a later open creates a fresh dialog instead
			// of finding the closing one.
			while (UIDlgTutorial.instance)
				yield return null;

			yield return UnityUtil.WaitForSeconds(TutorialManager.instance.dialogGapTime, true);

			mIsClosingDialog = false;
		}

		/// <summary>
		/// Completion is set after _ProcessTutorial returns by any path. A subclass that ends early
		/// with yield break is still marked complete and saved.
		/// </summary>
		public IEnumerator ProcessTutorial()
		{
			yield return _ProcessTutorial();

			if (AnalyticsManager.instance)
			{
				AnalyticsManager.instance.LogEvent("Tutorial",
					string.Format("Complete-{0}", tutorialName), "Complete Tutorial");
			}

			isComplete = true;
		}

		protected abstract IEnumerator _ProcessTutorial();

		/// <summary>
		/// Pumps the dialog's enumerator by hand and passes on each yielded value, so that value
		/// goes to this coroutine's runner.
		/// </summary>
		protected IEnumerator WaitForInput()
		{
			IEnumerator processInput = dialog.WaitForInput();

			while (processInput.MoveNext())
				yield return processInput.Current;
		}

		/// <summary>
		/// For the prefix "Tutorial/Boss" it runs "Tutorial/Boss/01", "Tutorial/Boss/02" and so on,
		/// and stops at the first number with no localization key. If "/01" is missing, no step
		/// runs. "D2" pads to two digits, so 9 becomes "09" and 100 stays "100".
		/// </summary>
		protected IEnumerator ProcessTutorial(string prefix, string layoutName = "Bottom")
		{
			TutorialStep.layoutName = layoutName;

			if (dialog && !string.IsNullOrEmpty(TutorialStep.speaker))
				dialog.speaker = TutorialStep.speaker;

			// The prefix and number are attached to exception logs while the steps run, and reset
			// once the loop ends.
			Logger_Network.SetExceptionLogValue("Tutorial.Prefix", prefix);
			currentNumber = 1;

			while (true)
			{
				Logger_Network.SetExceptionLogValue("Tutorial.Number", currentNumber.ToString());
				currentDescription = prefix + "/" + currentNumber.ToString("D2");
				string nextDescription = prefix + "/" + (currentNumber + 1).ToString("D2");

				if (!LocalizationManager.instance.HasKey(currentDescription))
					break;

				IEnumerator processKey = ProcessTutorialKey(currentDescription, nextDescription);

				while (processKey.MoveNext())
					yield return processKey.Current;

				++currentNumber;
			}

			Logger_Network.ResetExceptionLogValue("Tutorial.Prefix");
			Logger_Network.ResetExceptionLogValue("Tutorial.Number");
		}

		/// <summary>
		/// Handles one key in this order: pre-process, open the dialog, info tags, input tags,
		/// custom input, button text, wait, input-tag action, optional close, custom actions, timed
		/// wait, then clearing objects for the next key.
		/// </summary>
		protected IEnumerator ProcessTutorialKey(string descriptionKey, string nextKey)
		{
			if (AppManager.debugMode)
				LogMon.Log("TutorialStep.ProcessTutorialKey() : Begin (" + descriptionKey + ")");

			Logger_Network.SetExceptionLogValue("Tutorial.DescKey", descriptionKey);
			Logger_Network.SetExceptionLogValue("Tutorial.NextKey", nextKey);

			string inputTag = string.Empty;
			string inputTagArg = string.Empty;

			// A "/UsePrevInput" sub-key keeps the input objects from the previous key instead of
			// clearing them.
			bool clearObjects = !LocalizationManager.instance.HasKey(descriptionKey + "/UsePrevInput");
			bool showDialog = false;
			string description = string.Empty;

			// The key itself is passed as the description. A key whose text is empty still runs
			// its actions, but with the text box hidden.
			if (!string.IsNullOrEmpty(LocalizationManager.instance.Get(descriptionKey)))
			{
				showDialog = true;
				description = descriptionKey;
			}
			else
				showDialog = false;

			if (LocalizationManager.instance.HasKey(descriptionKey + "/Layout"))
				layoutName = LocalizationManager.instance.Get(descriptionKey + "/Layout");

			if (LocalizationManager.instance.HasKey(descriptionKey + "/PreProcess"))
				yield return _ProcessPreProcess(LocalizationManager.instance.Get(descriptionKey + "/PreProcess"));

			// The next button is passed as false here and decided later, after the input objects
			// exist.
			yield return ProcessOpenDialog(layoutName, description, showDialog, false, clearObjects);

			dialog.showBackground = true;

			{
				// Reads "InfoTag/1", "InfoTag/2" and so on until one is missing. "tag,true" sets
				// up the tagged objects as non-input highlights, while "tag" or "tag,false" only
				// moves them. bool.Parse throws on text other than true or false.
				int i = 1;

				while (true)
				{
					string key = string.Format("{0}/InfoTag/{1}", descriptionKey, i);

					if (!LocalizationManager.instance.HasKey(key))
						break;

					string tagValue = LocalizationManager.instance.Get(key);
					string[] tagArgs = tagValue.Split(',');

					if (tagArgs.Length > 1 && bool.Parse(tagArgs[1]))
						dialog.SetupInputObjects(tagArgs[0], true, false);
					else
						dialog.MoveInputObjects(tagArgs[0]);

					++i;
				}
			}

			{
				// Each "InputTag/n" overwrites inputTag, so only the last tag's name reaches
				// _ProcessInputTag. For example, "Tutorial_Inventory,true,HuntingBag" gives the
				// tag "Tutorial_Inventory", the flag true and the argument "HuntingBag".
				// inputTagArg changes only when a value has three parts, so an earlier argument
				// can carry over.
				int i = 1;

				while (true)
				{
					string key = string.Format("{0}/InputTag/{1}", descriptionKey, i);

					if (!LocalizationManager.instance.HasKey(key))
						break;

					inputTag = LocalizationManager.instance.Get(key);
					string[] tagValue = inputTag.Split(',');

					if (tagValue.Length > 2)
						inputTagArg = tagValue[2];

					if (tagValue.Length > 1)
					{
						inputTag = tagValue[0];
						dialog.SetupInputObjects(inputTag, bool.Parse(tagValue[1]), true);
					}
					else
						dialog.SetupInputObjects(inputTag, true, true);

					++i;
				}
			}

			if (LocalizationManager.instance.HasKey(descriptionKey + "/CustomInput"))
				yield return _ProcessCustomInput(LocalizationManager.instance.Get(descriptionKey + "/CustomInput"));

			if (LocalizationManager.instance.HasKey(descriptionKey + "/Button"))
				dialog.buttonText = descriptionKey + "/Button";

			// An explicit "/ShowNextButton" forces the button on. Otherwise the button shows only
			// when there is no input object, so a key without one still has a way forward.
			if (LocalizationManager.instance.HasKey(descriptionKey + "/ShowNextButton"))
				dialog.showNextButton = true;
			else
				dialog.showNextButton = !dialog.hasInputObject;

			if (LocalizationManager.instance.HasKey(descriptionKey + "/CustomWait"))
				yield return _ProcessCustomWait(LocalizationManager.instance.Get(descriptionKey + "/CustomWait"));
			else
				yield return WaitForInput();

			// The tag's action runs after the wait, that is, after the player has responded to the
			// highlighted object.
			if (!string.IsNullOrEmpty(inputTag))
				yield return _ProcessInputTag(inputTag, inputTagArg);

			if (LocalizationManager.instance.HasKey(descriptionKey + "/CloseDialog"))
				yield return ProcessCloseDialog();

			// The value is a comma-separated list and empty entries are skipped. For example,
			// "CloseInventory,,EnterScene" runs two actions.
			if (LocalizationManager.instance.HasKey(descriptionKey + "/ProcessCustom"))
			{
				string processCustom = LocalizationManager.instance.Get(descriptionKey + "/ProcessCustom");
				string[] customNames = processCustom.Split(',');

				for (int i = 0; i < customNames.Length; ++i)
				{
					if (!string.IsNullOrEmpty(customNames[i]))
						yield return _ProcessTutorialCustom(customNames[i]);
				}
			}

			if (LocalizationManager.instance.HasKey(descriptionKey + "/WaitForSeconds"))
			{
				// float.Parse uses the invariant culture. The loop uses unscaled time so it
				// also runs while time is frozen.
				float seconds = float.Parse(LocalizationManager.instance.Get(descriptionKey + "/WaitForSeconds"), System.Globalization.CultureInfo.InvariantCulture);
				float elapsed = 0.0f;

				while (elapsed < seconds)
				{
					yield return null;
					elapsed += Time.unscaledDeltaTime;
				}
			}

			// Looks ahead to the next key: its "/UsePrevInput" sub-key keeps the current objects
			// alive across the step boundary.
			bool clearNext = !LocalizationManager.instance.HasKey(nextKey + "/UsePrevInput");

			if (clearNext && dialog)
				dialog.ClearObjects();

			Logger_Network.ResetExceptionLogValue("Tutorial.DescKey");
			Logger_Network.ResetExceptionLogValue("Tutorial.NextKey");

			if (AppManager.debugMode)
				LogMon.Log("TutorialStep.ProcessTutorialKey() : End (" + descriptionKey + ")");
		}

		/// <summary>
		/// This is null when selectedItem is not equipment; potion below works the same way for
		/// usable items.
		/// </summary>
		protected ItemEquipment equipItem
		{
			get { return selectedItem as ItemEquipment; }
		}

		protected ItemUsable potion
		{
			get { return selectedItem as ItemUsable; }
		}

		/// <summary>
		/// The hooks below read these fields. Within this class only hpShortcutSlots and sceneItem
		/// are assigned.
		/// </summary>
		protected Item selectedItem;
		protected UIItem inventorySlot;
		protected UIShopListItem shopItem;
		protected UISceneListItem sceneItem;
		protected UIShortcutSlots hpShortcutSlots;

		/// <summary>
		/// Dispatches on the input tag name. An unknown name does nothing, and every tag is skipped
		/// when there is no self character.
		/// </summary>
		protected virtual IEnumerator _ProcessInputTag(string tagName, string tagArg)
		{
			if (!D.selfCharacter)
			{
				LogMon.LogError("TutorialStep._ProcessInputTag() error : D.SelfCharacter is null !!!");
				yield break;
			}

			if (tagName == "Tutorial_Inventory")
			{
				yield return ProcessOpenInventory(tagArg == "HuntingBag", tagArg == "Inventory", "Upper", true, false);
			}
			else if (tagName == "Tutorial_Inv_Close")
			{
				yield return ProcessCloseDialog();

				if (UIDlgItemDetail.instance)
				{
					UIDlgItemDetail.instance.CloseDialog();
					yield return UnityUtil.WaitForSeconds(TutorialManager.instance.dialogGapTime, true);
				}

				if (inventory)
					inventory.CloseDialog();
				else
					LogMon.LogError("TutorialStep._ProcessInputTag() error : Tag(" + tagName + ") D.SelfCharacter is null !!!");
			}
			else if (tagName == "Tutorial_Potion")
			{
				yield return ProcessCloseDialog();
				yield return UIStructure.ProcessClickStructure(StructureType.Shop_Etc);
			}
			else if (tagName == "Tutorial_Equipments")
			{
				yield return ProcessCloseDialog();
				yield return UIStructure.ProcessClickStructure(StructureType.Shop_Equipment);
			}
			else if (tagName == "Tutorial_Buy_Max")
			{
				if (buyItem)
					buyItem.OnClickMax();
				else
					LogMon.LogError("TutorialStep._ProcessInputTag() error : Tag(" + tagName + ") buyItem is null !!!");
			}
			else if (tagName == "Tutorial_Buy_Buy")
			{
				if (dialog)
					dialog.ClearObjects();
				else
					LogMon.LogError("TutorialStep._ProcessInputTag() error : Tag(" + tagName + ") dialog is null !!!");

				yield return ProcessCloseDialog();
				yield return UnityUtil.WaitForSeconds(TutorialManager.instance.dialogGapTime, true);

				if (buyItem)
					buyItem.OnClickBuy();
				else
					LogMon.LogError("TutorialStep._ProcessInputTag() error : Tag(" + tagName + ") buyItem is null !!!");
			}
			else if (tagName == "Tutorial_Shop_Close")
			{
				yield return ProcessCloseDialog();

				if (buyItem)
				{
					buyItem.CloseDialog();
					yield return UnityUtil.WaitForSeconds(TutorialManager.instance.dialogGapTime, true);
				}

				if (shop)
					shop.CloseDialog();
				else
					LogMon.LogError("TutorialStep._ProcessInputTag() error : Tag(" + tagName + ") shop is null !!!");
			}
			else if (tagName == "Tutorial_SinkRuins")
			{
				yield return ProcessCloseDialog();
				D.selfController.PortalFromTown(SceneGroup.SinkRuins);
				yield return null;
			}
			else if (tagName == "Tutorial_BarEditor_Close")
			{
				if (DataProxy.instance)
					DataProxy.instance.showBarEditor = false;
				else
					LogMon.LogError("TutorialStep._ProcessInputTag() error : Tag(" + tagName + ") DataProxy is null !!!");
			}
			else if (tagName == "Tutorial_Inv_Identify")
			{
				// When the identify price reports not enough, Increase(1) is called on it, and
				// then identify is clicked. Two frames are yielded afterwards.
				if (UIDlgItemDetail.instance && UIDlgItemDetail.instance.item)
				{
					if (!UIDlgItemDetail.instance.item.identifyPrice.hasEnough)
						UIDlgItemDetail.instance.item.identifyPrice.Increase(1, "Tutorial.IdentifyPrice");

					UIDlgItemDetail.instance.OnClickIdentify();
				}
				else
					LogMon.LogError("TutorialStep._ProcessInputTag() error : Tag(" + tagName + ") UIDlgItemDetail is null !!!");

				yield return null;
				yield return null;
			}
		}

		protected virtual IEnumerator _ProcessCustomInput(string inputName)
		{
			if (inputName == "HpShortcut")
			{
				// Clones the tagged HP shortcut objects and binds the first clone that has a
				// UIShortcutSlots component to the character's HP shortcut slots.
				List<GameObject> clones = dialog.SetupInputObjects("Tutorial_HpShortcut", false, true);
				hpShortcutSlots = null;

				for (int i = 0; i < clones.Count; ++i)
				{
					UIShortcutSlots slots = clones[i].GetComponent<UIShortcutSlots>();

					if (!slots)
						continue;

					slots.shortcutSlots = null;
					slots.shortcutSlots = D.selfCharacter.shortcutSlotsHP;
					hpShortcutSlots = slots;
					break;
				}
			}
			else if (inputName == "Portal_SinkRuins_1")
			{
				sceneItem = null;

				// Polls once per frame, for as many frames as needed, until the scene list has an
				// entry for floor 1.
				while (!sceneItem)
				{
					sceneItem = selectScene.uiTemplateList.FindListItem((Scene x) =>
					{
						return x.floorNumber == 1;
					}) as UISceneListItem;

					yield return null;
				}

				// The clone gets the original's template and refreshes itself so it displays the
				// same scene.
				UISceneListItem clone = dialog.SetupInputObject<UISceneListItem>(sceneItem);

				if (clone)
				{
					clone.template = sceneItem.template;
					clone.UpdateData();
				}
			}
			else if (inputName == "Inventory_Item")
			{
				UIItem clone = dialog.SetupInputObject<UIItem>(inventorySlot);

				if (clone)
					clone.item = selectedItem;
			}
			else if (inputName == "Shop_Item")
			{
				UIShopListItem clone = dialog.SetupInputObject<UIShopListItem>(shopItem);

				if (clone)
				{
					clone.itemPrice = selectedItem.price;
					clone.GetComponentInChildren<UIItem>().item = selectedItem;
					selectedItem.UpdateData();
				}
			}
		}

		/// <summary>
		/// "Layout_Center" moves the main layout to the center and waits until it stops moving.
		/// Other names do nothing.
		/// </summary>
		protected virtual IEnumerator _ProcessPreProcess(string processName)
		{
			if (processName == "Layout_Center" && UIMainLayout.instance)
			{
				UIMainLayout.instance.MoveToCenter(false, true);

				while (UIMainLayout.instance.isMoving)
					yield return null;
			}
		}

		/// <summary>
		/// "SelectScene" and "EnterScene" use the sceneItem found by the "Portal_SinkRuins_1"
		/// custom input, so that input must run in an earlier or the same key.
		/// </summary>
		protected virtual IEnumerator _ProcessTutorialCustom(string customName)
		{
			if (customName == "SelectScene")
			{
				selectScene.selectedScene = sceneItem.template;
			}
			else if (customName == "Portal_Town")
			{
				DataProxy.instance.ShowPortalButtons();
			}
			else if (customName == "EnterScene")
			{
				sceneItem.OnClickEnter();
			}
			else if (customName == "OpenItemDetail")
			{
				yield return ProcessItemDetail(selectedItem, "Bottom", true, false);
			}
			else if (customName == "OpenBuyItem")
			{
				yield return ProcessOpenBuyItem(selectedItem, "Bottom", true, false);
			}
			else if (customName == "EquipItem")
			{
				if (dialog)
					dialog.ClearObjects();

				yield return ProcessCloseDialog();

				if (UIDlgItemDetail.instance && UIDlgItemDetail.instance.closeOnEquip)
				{
					UIDlgItemDetail.instance.CloseDialog();
					yield return UnityUtil.WaitForSeconds(TutorialManager.instance.dialogGapTime, true);
				}

				NorneFen.GDK.Item oldItem;
				// Any item that was swapped out of the slot is put back into the inventory.
				D.selfCharacter.itemEquipments.EquipItem(equipItem.equipSlot, equipItem, out oldItem);

				if (oldItem)
					D.selfCharacter.itemInventory.AddItemForce(oldItem);

				if (UIDlgItemDetail.instance)
					UIDlgItemDetail.instance.CloseDialog();

				yield return null;
			}
			else if (customName == "CloseInventory")
			{
				if (inventory)
				{
					yield return ProcessCloseDialog();

					if (UIDlgItemDetail.instance)
					{
						UIDlgItemDetail.instance.CloseDialog();
						yield return UnityUtil.WaitForSeconds(TutorialManager.instance.dialogGapTime, true);
					}

					if (inventory)
						inventory.CloseDialog();
				}
			}
		}
	}
}
