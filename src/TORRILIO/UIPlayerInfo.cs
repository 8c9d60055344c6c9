/*
 * Shows a summary card for one Character. Setting playerCharacter refreshes it, and Update
 * refreshes it again at most once every five seconds. RefreshInfo creates a UICharacter template
 * on first use, tints pkColorPanel with the character's PK color, fills the observable text fields
 * and pushes them with one UpdateData call. Clicking the template or calling ShowDetail logs
 * analytics and asks playerList for the detail view. AttackPlayer sets the local controller's
 * target to this character's actor.
 */
using System;

using System.Collections.Generic;

using NorneFen;
using NorneFen.Analytics;
using NorneFen.UI;

using UnityEngine;
using UnityEngine.UI;

namespace TORRILIO
{
	public class UIPlayerInfo : DataContainer
	{
		private Character mPlayerCharacter;
		private UICharacter mUiCharacter = null;
		
		public UIPlayerList playerList = null;
		
		public Graphic pkColorPanel = null;
		
		public string uiTemplateType;
		public Transform uiTemplateParent = null;
		
		[NonSerialized] [DataObservable] public bool isUnknown = true;
		[NonSerialized] [DataObservable] public bool isKnown = true;
		
		[NonSerialized] [DataObservable] public string characterName = string.Empty;
		[NonSerialized] [DataObservable] public string level = string.Empty;
		[NonSerialized] [DataObservable] public string physicalDamage = string.Empty;
		[NonSerialized] [DataObservable] public string physicalDefense = string.Empty;
		[NonSerialized] [DataObservable] public Sprite hpPotionSprite = null;
		[NonSerialized] [DataObservable] public string hpPotionCount = string.Empty;
		[NonSerialized] [DataObservable] public string goldCount = string.Empty;
		[NonSerialized] [DataObservable] public string itemCount = string.Empty;
		
		/// <summary>
		/// Assigning the same reference does nothing; any change refreshes the card at once.
		/// </summary>
		public Character playerCharacter
		{
			get { return mPlayerCharacter; }
			set
			{
				if(mPlayerCharacter == value) return;
				Character oldCharacter = mPlayerCharacter;
				mPlayerCharacter = value;
				OnChangeCharacter(oldCharacter);
			}
		}

		[DataObservable] public PlayerController playerController
		{
			get { return playerCharacter ? playerCharacter.playerController : null; }
		}
		
		private bool mIsSelected = true;
		/// <summary>
		/// A selected card is scaled to 1.1 times normal size; the observable is pushed before the
		/// scale changes.
		/// </summary>
		[DataObservable] public bool isSelected
		{
			get { return mIsSelected; }
			set 
			{
				if(mIsSelected == value) return;
				mIsSelected = value;
				
				this.UpdateData("isSelected", isSelected);
				transform.localScale = value ? Vector3.one * 1.1f : Vector3.one;
			}
		}

		/// <summary>
		/// Detaches the click handler and destroys the template made by RefreshInfo, which may live
		/// under uiTemplateParent rather than under this object.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if(mUiCharacter)
			{
				mUiCharacter.onClickTemplate.Remove(OnClickCharacter);
				UIManager.Destroy(mUiCharacter.gameObject);
				mUiCharacter = null;
			}
		}
		
		protected virtual void OnChangeCharacter(Character oldCharacter)
		{
			RefreshInfo();
		}
		
		/// <summary>
		/// If the template cannot be created, this returns before touching any field, and the next
		/// call tries again.
		/// </summary>
		public void RefreshInfo()
		{
			if(!mUiCharacter)
			{
				mUiCharacter = UIManager.instance.InstantiateUiTemplate<UICharacter>(uiTemplateType, uiTemplateParent ? uiTemplateParent : transform);
				if(!mUiCharacter) return;
				mUiCharacter.onClickTemplate.Add(OnClickCharacter);
			}
			
			mUiCharacter.character = playerCharacter;
			
			if(pkColorPanel)
			{
				Color pkColor = PKManager.instance.GetIdColor(playerCharacter);
				// Only the hue comes from the PK color; the panel keeps its own alpha.
				pkColor.a = pkColorPanel.color.a;
				pkColorPanel.color = pkColor;
			}
			
			// Fields fill only when both the local character and the shown character exist.
			// Otherwise they are cleared and the card is forced selected.
			if(D.selfCharacter && playerCharacter)
			{
				isKnown = false;
				isUnknown = !isKnown;

				characterName = playerCharacter.characterName;
				
				if(isUnknown)
				{
					physicalDamage = "???";
					hpPotionCount = "???";
				}
				else
				{
					physicalDamage = playerCharacter.factorContainer.PhysicalDamage.ToString("G");
					hpPotionCount = PKManager.instance.GetPotionCount(playerCharacter.hpPotionRateValue);
				}
				
				level = playerCharacter.levelContainer.Level.ToString("G");
				
				// Show potion & item count
				if(playerCharacter.autoItemSlot1.usingItem == null)
				{
					hpPotionSprite = null;
				}
				else
				{
					hpPotionSprite = playerCharacter.autoItemSlot1.usingItem.shortcutIcon;
				}

				// Sums gold over every hunting bag slot, for example stacks of 100 and 50 give
				// "150".
				int myGold = 0;
				for(int i = 0; i < playerCharacter.huntingBag.slots.Count; ++i)
				{
					ItemCurrency itemCurrency = playerCharacter.huntingBag.slots[i] as ItemCurrency;
					if(itemCurrency && itemCurrency.currencyType == CurrencyType.Gold)
						myGold += itemCurrency.itemCount;
				}
				goldCount = myGold.ToString("G");

				// When any gold is found, one occupied slot is left out of the count: 5 occupied
				// slots with gold show "4".
				if(myGold > 0)
					itemCount = (playerCharacter.huntingBag.occupiedSlots - 1).ToString("G");
				else 
				itemCount = playerCharacter.huntingBag.occupiedSlots.ToString("G");
			}
			else 
			{
				isKnown = true;
				isUnknown = true;
				isSelected = true;

				characterName = string.Empty;
				level = string.Empty;

				hpPotionSprite = null;
				hpPotionCount = string.Empty;

				goldCount = string.Empty;
				itemCount = string.Empty;
			}

			// A single UpdateData call pushes all observable fields together.
			this.UpdateData();
		}
		
		private void OnClickCharacter(UITemplateRef templateRef)
		{
			ShowDetail();
		}

		public void ShowDetail()
		{
			if(AnalyticsManager.instance)
				AnalyticsManager.instance.LogEvent("Button", "PlayerDetail", D.selfScene ? D.selfScene._templateName : string.Empty, 0);

			playerList.ShowDetail(this);
		}
		
		private float mLastUpdatedTime = 0f;
		/// <summary>
		/// Refreshes at most once per five seconds of scaled time; the stamp starts at 0, so the
		/// first refresh here waits until Time.time reaches 5.
		/// </summary>
		protected virtual void Update()
		{
			if(mLastUpdatedTime + 5f > Time.time)
				return;
			
			mLastUpdatedTime = Time.time;
			RefreshInfo();
		}
		
		public void AttackPlayer()
		{
			// Ignored when there is no local controller, it is already PKing, or the local
			// character is dead.
			if(!D.selfController || D.selfController.isPKing || D.selfCharacter.status == CharacterStatus.Dead)
				return;

			if(AnalyticsManager.instance)
				AnalyticsManager.instance.LogEvent("Button", "Upper PK", D.selfScene ? D.selfScene._templateName : string.Empty, 1);

			D.selfController.targetActor = playerCharacter.actor;
		}
	}
}
