/*
 * Wraps a Skill instance created from skillTemplate when the item instance is created. The skill
 * is parented under the item, its level follows the enchant level, and its factor container is
 * affected by skillOptions. _UseItem checks the owner and the allowed character statuses, then
 * casts the skill at the current target or clicked actor. OnCastSkill consumes one unit when
 * decreaseCountWhenUse is set and the cast reported no error.
 */
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TORRILIO
{
	public class ItemSkill : ItemIngredient
    {
		// 네트워크 데이터 키 목록
		public enum NetworkData : int
		{
			SkillOptions =      91,
		}

		#region : Field, Property :

		[TemplateAttribute(typeof(Skill))]
		public Skill skillTemplate;

		// 아이템을 사용했을 때 아이템의 수량을 소모시킬지 정한다.
		public bool decreaseCountWhenUse;

		// 이동 스펠류를 표시한다.
		public bool isPortalItem;

		// 장비 아이템 옵션 값들
		[NetworkData((byte)NetworkData.SkillOptions, true, false, false)]
		public SkillOptionContainer skillOptions = new SkillOptionContainer();
		public FactorSpawner optionFactorSpanwer;

		// 장착시에도 사용이 가능한지 여부
		public bool usableOnEquipped = true;

		// 사용 가능한 대상 상태 
		public CharacterStatus[] usableStatus = new CharacterStatus[1];
		/// <summary>
		/// Set form of usableStatus, rebuilt by Setup when its count no longer matches the array.
		/// </summary>
		private HashSet<CharacterStatus> mUsable = new HashSet<CharacterStatus>();

		// 포션 등에서는 _skill이 null이다.
		private Skill mSkill;
		[DataObservable]
		public Skill skill
		{
			get { return mSkill; }
		}

		public override ItemType itemType
		{
			get { return ItemType.Skill; }
		}

		public override string factorString
		{
			get { return (skill != null && skill.skillFactorContainer != null ? FactorManager.GetDescription(skill.skillFactorContainer) : string.Empty); }
		}

		public override string optionString
		{
			get
			{
				if (skill == null)
					return string.Empty;

				return FactorManager.GetDescription(skillOptions);
			}
		}

		public override bool isUsable
		{
			get { return true; }
		}


		#endregion

		#region : Member Function :

		void Setup()
		{
			mUsable.Clear();
			// Duplicate statuses in the array collapse into one entry in the set.
			for (int i = 0; i < usableStatus.Length; ++i)
			{
				mUsable.Add(usableStatus[i]);
			}
		}

		public bool IsUsableStatus(CharacterStatus status)
		{
			return mUsable.Contains(status);
		}

		///
		/// Override member
		///

		protected override void OnChangeEquipments(IItemEquipments equipments)
		{
			base.OnChangeEquipments(equipments);

			// The skill object is active only while the item is equipped, and only for skills
			// usable when equipped.
			if (skill != null && usableOnEquipped)
			{
				skill.gameObject.SetActive(this.isEquipped);
			}
		}

		protected override void OnChangeOwner(ITemplateInstanceBase oldOwner)
		{
			base.OnChangeOwner(oldOwner);

			if (skill)
			{
				skill.owner = owner;
			}
		}

		protected override void OnChangeEnchantNumber()
		{
			base.OnChangeEnchantNumber();

			// Skill level follows enchantLevel, as it does at creation.
			if (skill)
				skill.level = enchantLevel;
		}

		public override void OnCreatedInstance()
		{
			base.OnCreatedInstance();

			if (skillTemplate)
			{
				mSkill = SkillManager.instance.CreateInstance(skillTemplate.templateId, System.Guid.NewGuid()) as Skill;
				mSkill.transform.SetParent(this.transform);
				mSkill.level = enchantLevel;
				mSkill.itemSkill = this;
				// Hooks skillOptions to the skill's factor container so option values apply to the
				// skill.
				if (mSkill.skillFactorContainer != null)
					skillOptions.AffectsTo(mSkill.skillFactorContainer);
			}
		}

		public virtual void OnCastSkill(string error)
		{
			// Consumes a unit only when the error is null or empty, which marks a successful cast.
			if (decreaseCountWhenUse && string.IsNullOrEmpty(error))
			{
                // Logs through the owner when it uses system logs, otherwise through the item,
                // recording the count before the decrement.
                if (this.owner && this.owner.useSystemLog)
                    this.owner.AddSystemLog(NetworkSystemLogLevel.Information, "UseSkillItem", string.Empty, "category", "Skill", "OldCount", itemCount.ToString()).AddLogValues(this, "Item");
                else if(this.useSystemLog)
                    this.AddSystemLog(NetworkSystemLogLevel.Information, "UseSkillItem", string.Empty, "category", "Skill", "OldCount", itemCount.ToString());
                // Status becomes Consumed before the count drops from 1 to 0.
                if (itemCount == 1)
					itemStatus = ItemStatus.Consumed;
                itemCount--;
			}
		}

        protected override bool _UseItem(bool playCoolTime)
        {
            // Rebuilds when the counts differ, as on first use with an empty set; if the array
            // holds duplicates, the set stays smaller and the rebuild repeats on every use.
            if (usableStatus.Length != mUsable.Count)
                Setup();

            Character user = owner;
			if (!user)
				return false;

			if (skill)
			{
				skill.owner = user;
            }

            // Fails when the owner's status is not among the allowed statuses.
            if (!IsUsableStatus(user.status))
				return false;

			// The target comes from the self controller, falling back to the clicked actor, and
			// may still be null.
			CharacterActor target = D.selfController.targetActor;
			if (!target)
				target = D.selfController.clickedActor;

			if (isPortalItem)
            {
                if (user.playerController)
                {
                    user.playerController.portalType = "Item";
                }
            }

			// A teleport already in progress is made stoppable and cleared so the portal item can
			// cast.
			if (isPortalItem && user.actor.currentActionType == ActionType.Teleport)
			{
                user.actor.currentAction.stoppable = true;
                user.actor.ClearActions(true, true);
			}

            user.controller.CastSkill(target, skill, true, true);

            // Returns true as soon as the cast has been requested.
            return true;
		}

		#endregion
	}
}
