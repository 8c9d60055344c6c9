/*
 * Wraps a Pet character instance inside an equipment item. The pet is created in OnSetupItem, or
 * looked up by id when petInstanceId is set from network data, and it is removed when the item
 * returns to cache or is removed. While the pet exists, display factors, option text and option
 * rolling come from its skill containers instead of the item's. RefreshScene either warps the pet
 * near an equipped owner in a non-town scene and has it follow, or stops it, unloads it and
 * parents it under the item. Equipment changes move a scene-change listener to the new owner.
 */
using NorneFen;
using Newtonsoft.Json;
using NorneFen.GDK;
using NorneFen.UI;
using NorneFen.Network;

namespace TORRILIO
{
	public class ItemPet : ItemEquipment
	{
		// 네트워크 데이터 키 목록
		public new enum NetworkData : int
		{
			/// <summary>
			/// These keys replace the hidden base enum's members in this class; itemOptions still
			/// uses key 61 from ItemEquipment.
			/// </summary>
			PetType = 81,
			PetInstanceId = 82,
		}

		#region : Field, Property :

		[TemplateAttribute(typeof(Pet))]
		public Pet petTemplate;

		/// <summary>
		/// Last id received through petInstanceId. It is reported while no pet exists and is
		/// cleared on cache return or removal.
		/// </summary>
		private System.Guid mLastPetInstanceId;

		private Pet mPetInstance;

		public override bool isLoadingLinkedNetworkData
		{
			// True while the linked pet is still loading its own network data.
			get { return petInstance != null && petInstance.IsLoadingNetworkData(); }
		}

		/// <summary>
		/// Reads as the template's network branch name; a write only checks the incoming value
		/// against the template and changes nothing.
		/// </summary>
		[NetworkData((byte)NetworkData.PetType, false, false, false)]
		public string petType
		{
			get
			{
				if (petTemplate == null)
				{
					LogMon.LogError("ItemPet.get_petType error : item(" + debugInfo + ")'s petTemplate is null !!!", this);
					return string.Empty;
				}
				return petTemplate.GetNetworkBranchName();
			}
			set
			{
				// 해당 데이터는 읽기전용
				if (petTemplate == null)
				{
					LogMon.LogError("ItemPet.set_petType error : item(" + debugInfo + ")'s petTemplate is null !!!", this);
					return;
				}
				if (petTemplate.GetNetworkBranchName() != value)
				{
					LogMon.LogError("ItemPet.set_petType error : item(" + debugInfo + ") value(" + value + ") is not same as petTemplate !!!", this);
				}
			}
		}

		[NetworkData((byte)NetworkData.PetInstanceId, false, false, false)]
		public System.Guid petInstanceId
		{
			// Falls back to the stored id until a pet instance exists.
			get { return (mPetInstance != null ? mPetInstance.instanceId : mLastPetInstanceId); }
			set
			{
				mLastPetInstanceId = value;
				// 이미 펫이 있는데 아이디가 다른경우
				if (mPetInstance != null)
				{
					// If a pet exists with a different id, its id is overwritten, its data is
					// reloaded with OnReceivePet as the callback, and it is rebound to this item.
					if (mPetInstance.instanceId != value)
					{
						LogMon.LogError("ItemPet.set_petInstanceId error : differentId, Character(" + (owner ? owner.debugInfo : string.Empty) +
										"), Item(" + debugInfo + "), OldId(" + mPetInstance.instanceId.ToString() + "), PetId(" + value.ToString() + ") !!!");
						mPetInstance.instanceId = value;
						mPetInstance.LoadNetworkData(new System.Action<RequestPacket, ResponsePacket>[] {
							new System.Action<RequestPacket, ResponsePacket>(OnReceivePet) }
						);
						mPetInstance.petItem = this;
					}
				}
				else
				{
					bool isNewId = false;
					// 이미 펫이 있는데 아이디가 다른경우
					if (mPetInstance != null)
					{
						if (mPetInstance.instanceId != value)
						{
							LogMon.LogError("ItemPet.set_petInstanceId error : Item(" + debugInfo + "), OldPet(" + mPetInstance.instanceId.ToString() + "), NewPet(" + value.ToString() + ") !!!");
						}
						return;
					}
					else
					{
						// An empty id stands for a new pet: a fresh Guid is generated and the item
						// is marked dirty at the end.
						if (value == System.Guid.Empty)
						{
							value = System.Guid.NewGuid();
							isNewId = true;
						}
						mPetInstance = CharacterManager.instance.GetOrRequestNetworkInstance(petTemplate.templateId, value, false, true) as Pet;
						mPetInstance.petItem = this;

						// Equipping a newly linked pet makes the owner refresh its "pet" data.
						if (isEquipped && owner)
						{
							owner.UpdateData("pet");
						}
						RefreshScene();

						if (isNewId == true)
						{
							this.MakeDirty(0.0f, true);
						}
					}
				}
			}
		}

		[DataObservable]
		public Pet petInstance
		{
			get { return mPetInstance; }
		}

		public override bool isEquippable
		{
			// An item whose pet does not exist yet, or whose pet sits in an incubator, cannot be
			// equipped.
			get { return base.isEquippable && petInstance != null && petInstance.incubator == null; }
		}

		public override UnityEngine.Sprite overlayIcon
		{
			get
			{
				if (petInstance != null)
				{
					// An incubated pet shows the incubator's icon as its overlay.
					if (petInstance.incubator != null)
					{
						return petInstance.incubator.iconSprite;
					}
				}
				return base.overlayIcon;
			}
		}

		public override bool isFixedEnchant
		{
			get { return petInstance != null && petInstance.generationFixed; }
		}

		public override IValueContainerEnum<Factor> displayTotalFactors
		{
			// With a pet, its base skills replace the item's total factors and its rare skills
			// replace the options, matching factorString and optionString below.
			get { return (petInstance != null ? petInstance.baseSkillValueContainer : base.displayTotalFactors); }
		}

		public override IValueContainerEnum<Factor> displayOptionFactors
		{
			get { return (petInstance != null ? petInstance.rareSkillValueContainer : base.displayOptionFactors); }
		}

		 public override string factorString
		{
			get { return (petInstance != null ? FactorManager.GetDescription(petInstance.baseSkillValueContainer,	false)	: base.factorString); }
		}

		public override string optionString
		{
			get { return (petInstance != null ? FactorManager.GetDescription(petInstance.rareSkillValueContainer)			: base.optionString); }
		}

		public override string debugInfo
		{
			get { return base.debugInfo + ", PetId : " + petInstanceId.ToString(); }
		}

		#endregion

		#region : Member Function :

		protected override void OnReturnToCache()
		{
			base.OnReturnToCache();

			// Removes the pet from CharacterManager so a cached item keeps no live pet; the stored
			// id is cleared as well.
			if (mPetInstance != null)
			{
				CharacterManager.instance.RemoveInstance(mPetInstance);
				mPetInstance = null;
			}
			mLastPetInstanceId = System.Guid.Empty;
		}

		public override void AddSystemLogValue(NetworkSystemLog systemLog, string key)
		{
			base.AddSystemLogValue(systemLog, key);

			if (petInstance != null)
				petInstance.AddSystemLogValue(systemLog, key + ".Pet");
		}

		public override DialogBase OpenItemDetail()
		{
			if (owner && owner.isSelfPlayer)
			{
				// Only the local player's identified, Normal-status pet items open the pet dialog;
				// every other case falls back to the base detail view.
				if (isUnknown == false && itemStatus == ItemStatus.Normal)
				{
					// UI - Detail창 닫기
					if (UIDlgItemDetail.instance)
						UIDlgItemDetail.instance.CloseDialog();

					// UI - 펫 다이얼로그 오픈
					DialogManager.instance.OpenDialog<UIDlgMagicDoll>("MagicDoll");
					if (UIDlgMagicDoll.instance)
					{
						UIDlgMagicDoll.instance.petItem = this;
					}
					// Returns the dialog instance, which may be null if it did not open.
					return UIDlgMagicDoll.instance;
				}
			}

			return base.OpenItemDetail();
		}

		public override void DiceOptions()
		{
			// Without a pet, nothing is rolled, and base is not called, so itemOptions is left
			// untouched.
			if (petInstance != null)
				FactorManager.instance.DicePetRareSkill(petInstance);
		}

		protected override void OnChangeOwner(ITemplateInstanceBase oldOwner)
		{
			base.OnChangeOwner(oldOwner);

			// Marks the pet dirty whenever the item changes hands.
			if (petInstance != null)
				petInstance.MakeDirty(0.0f, false);
		}

		#region : comment :

		protected override void OnChangeEquipments(IItemEquipments oldEquipments)
		{
			base.OnChangeEquipments(oldEquipments);

			// The listener is removed from the old owner before it is added to the new one, so
			// only the current owner's scene changes trigger RefreshScene.
			if (oldEquipments != null)
			{
				Character character = (oldEquipments.owner as Character);
				if (character)
				{
					character.actor.onChangeScene.Remove(OnChangeOwnerScene);
				}
			}
			if (equipments != null && owner)
			{
				owner.actor.onChangeScene.Add(OnChangeOwnerScene);
			}

			RefreshScene();
		}

		protected override void OnSetupItem()
		{
			base.OnSetupItem();

			// A missing pet is created with a new Guid and both item and pet are marked dirty; an
			// existing pet only has its scene refreshed.
			if (!mPetInstance)
			{
				mPetInstance = CharacterManager.instance.CreateInstance(petTemplate.templateId, System.Guid.NewGuid()) as Pet;
				mPetInstance.petItem = this;
				RefreshScene();
				this.MakeDirty(0.0f, false);
				mPetInstance.MakeDirty(0.0f, false);
			}
			else
			{
				RefreshScene();
			}

			// Both branches then set up the pet character and its skill data.
			petInstance.SetupCharacter();
			petInstance.UpdateSkillData();
		}

		public override void OnRemovedInstance()
		{
			base.OnRemovedInstance();

			if (mPetInstance != null)
			{
				CharacterManager.instance.RemoveInstance(mPetInstance);
				mPetInstance = null;
			}
			mLastPetInstanceId = System.Guid.Empty;
		}

		private void RefreshScene()
		{
			if (petInstance == null)
				return;

			Scene currentScene = null;
			// Only an equipped item with an owner gives the pet a scene; otherwise the scene is
			// null and the else branch parks the pet.
			if (owner && isEquipped)
			{
				currentScene = owner.actor.scene;
			}

			petInstance.actor.scene = currentScene;

			// A town scene is treated like having no scene, so the pet is parked.
			if (currentScene != null && !currentScene.sceneOptions.isTown)
			{
				// Scene 이동
				if (!petInstance.pathMover)
				{
					// Path Mover 가 없으면 복제해온다.
					CharacterManager.instance.AttachOtherPathMover(petInstance);
				}
				
				// Uses a position from GetRandomPosition around the owner with 3.0 when scene
				// resources exist, otherwise the owner's exact position; both the transform and
				// the path mover are moved there.
				UnityEngine.Vector3 pos = (currentScene.sceneRes ? currentScene.sceneRes.GetRandomPosition(owner.position, 3.0f) : owner.position);
				petInstance.position = pos;
				petInstance.pathMover.Warp(pos);
				petInstance.controller.targetActor = owner.actor;
				if (petInstance.controller.isPlayingGame == false)
					petInstance.controller.PlayGame();
			}else
			{
				if (petInstance.controller.isPlayingGame == true)
					petInstance.controller.StopGame();
				if (petInstance.isLoaded == true)
					petInstance.Unload();

				if (petInstance.pathMover)
				{
					petInstance.actor.RemovePathMover();
				}
				// Parking re-parents the pet's root under this item's transform.
				petInstance.rootTransform.SetParent(this.transform);
			}
		}

		/// <summary>
		/// Listener registered in OnChangeEquipments that reruns RefreshScene on each scene change
		/// of the owner.
		/// </summary>
		protected virtual void OnChangeOwnerScene(ISceneObject sceneObject, NorneFen.GDK.Scene oldScene)
		{
			RefreshScene();
		}

        #endregion

		void OnReceivePet(RequestPacket request, ResponsePacket response)
		{
			// Only NORECORD is logged; other error codes are not handled here.
			if (response.errorCode == NetworkErrorCode.NORECORD)
			{
				LogMon.LogError("ItemPet.OnReceivePet() error : responseed NORECORD, Character(" + (owner ? owner.debugInfo : string.Empty) +
								"), Item(" + debugInfo + "), PetId(" + mLastPetInstanceId.ToString() + ") !!!");
			}
		}

        #endregion
    }
}
