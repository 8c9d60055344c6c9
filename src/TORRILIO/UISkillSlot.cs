/*
 * Equip slot bound to the self character's skill equipments, rebinding whenever the self
 * controller changes. The skill property derives from the equipped ItemSkill. Update polls its
 * usability and pushes isUsable only when it changes. When castSkill is set, slot and template
 * clicks also use the skill item.
 */
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
	public class UISkillSlot : UIEquipSlot
	{
		public bool									castSkill = false;

		private bool								mIsUsable;


		///////////////////////////////////////////////////////////////////////////////
		// global variables

		[DataObservable]
		new public Skill skill
		{
			get
			{
				var itemSkill = itemInstance as ItemSkill;
				return itemSkill ? itemSkill.skill : null;
			}
		}


		///////////////////////////////////////////////////////////////////////////////
		// functions

		protected override void Start()
		{
			base.Start();

			D.onChangeSelfController.Add(OnChangeSelfController);
			// Runs once immediately, so the slot is bound without waiting for the first controller
			// change.
			OnChangeSelfController();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			D.onChangeSelfController.Remove(OnChangeSelfController);
		}

		protected virtual void Update()
		{
			var skill = this.skill;

			// Comparing against the last seen value sends one update per change rather than one
			// every frame.
			if (skill && mIsUsable != skill.isUsable)
			{
				mIsUsable = skill.isUsable;
				skill.UpdateData("isUsable", skill.isUsable);
			}
		}

		protected virtual void OnChangeSelfController()
		{
			// With no self character, the slot is unbound.
			itemEquipments = D.selfCharacter ? D.selfCharacter.skillEquipments : null;
		}

		public override void OnClickSlot()
		{
			base.OnClickSlot();

			if (castSkill)
				CastSkill();
		}

		protected override void OnClickTemplate(UITemplateRef uiItem)
		{
			base.OnClickTemplate(uiItem);

			if (castSkill)
				CastSkill();
		}

		public void CastSkill()
		{
			var itemSkill = itemInstance as ItemSkill;
			// Needs both a self controller and an ItemSkill in the slot.
			if (!D.selfController || !itemSkill) return;

			itemSkill.UseItem(true);
		}

		public override void RefreshSlot()
		{
			base.RefreshSlot();

			// skill derives from itemInstance, so its binding is pushed again after each refresh.
			this.UpdateData("skill", skill);
		}
	}
}
