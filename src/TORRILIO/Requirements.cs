/*
 * Models requirements on items, factors and skills that a character must meet and can spend.
 * `Requirements` keeps three serialized lists, and `CheckSetup`, run lazily once by
 * `GetDescription`, `IsSatisfied` and `Consume`, flattens them into `allRequirements` and buckets
 * every entry with a `groupName` into a `RequirementGroup` sorted by `orderInGroup`. A group
 * passes when any member passes and spends only its first satisfied member, while ungrouped
 * entries must all pass and are each spent. When another `Requirements` is given as
 * `consumedRequirements`, each ungrouped entry looks for a matching ungrouped entry there via
 * `IsSameAs`. It then hands that entry on as `baseRequired`.
 */
using System.Collections.Generic;

using NorneFen;


namespace TORRILIO
{
	[System.Serializable]
	public abstract class RequirementBase : IDataContainer
	{
		/// <summary>
		/// A non-empty name makes this entry one alternative in the group of that name.
		/// `orderInGroup` sets its rank there, lowest first.
		/// </summary>
		public string groupName = string.Empty;
		public int orderInGroup;

		public bool isGroup { get { return !string.IsNullOrEmpty(this.groupName); } }

		protected RequirementBase() { }

		/// <summary>
		/// Used to pair this entry with an entry of another `Requirements` when a
		/// `consumedRequirements` set is passed in.
		/// </summary>
		public abstract bool IsSameAs(RequirementBase requirement);

		[DataObservable]
		public virtual string description { get { return GetDescription(D.selfCharacter); } }
		/// <summary>
		/// Only the first matching ungrouped entry is used, and with no match `baseRequired` is
		/// null. `allRequirements` of the other set stays empty until that set has run
		/// `CheckSetup`, and this method does not call it.
		/// </summary>
		public string GetDescription(Character character, Requirements consumedRequirements)
		{
			if (consumedRequirements != null)
			{
				for (int a = 0; a < consumedRequirements.allRequirements.Count; a++)
				{
					RequirementBase required = consumedRequirements.allRequirements[a];
					if (!required.isGroup && this.IsSameAs(required))
						return GetDescription(character, required);
				}
			}
			return GetDescription(character);
		}
		public string GetDescription(Character character)
		{
			return GetDescription(character, (RequirementBase)null);
		}
		/// <summary>
		/// Each subclass decides what `baseRequired` changes; null means there is no counterpart.
		/// </summary>
		public abstract string GetDescription(Character character, RequirementBase baseRequired);

		[DataObservable]
		public virtual bool isSatisfied { get { return IsSatisfied(D.selfCharacter); } }
		public bool IsSatisfied(Character character, Requirements consumedRequirements)
		{
			if (consumedRequirements != null)
			{
				for (int a = 0; a < consumedRequirements.allRequirements.Count; a++)
				{
					RequirementBase required = consumedRequirements.allRequirements[a];
					if (!required.isGroup && this.IsSameAs(required))
						return IsSatisfied(character, required);
				}
			}
			return IsSatisfied(character);
		}
		public bool IsSatisfied(Character character)
		{
			return IsSatisfied(character, (RequirementBase)null);
		}
		public abstract bool IsSatisfied(Character character, RequirementBase baseRequired);

		/// <summary>
		/// Returns right after the first match, so a requirement is consumed at most once per call.
		/// </summary>
		public void Consume(Character character, Requirements consumedRequirements)
		{
			if (consumedRequirements != null)
			{
				for (int a = 0; a < consumedRequirements.allRequirements.Count; a++)
				{
					RequirementBase required = consumedRequirements.allRequirements[a];
					if (!required.isGroup && this.IsSameAs(required))
					{
						Consume(character, required);
						return;
					}
				}
			}
			Consume(character);
		}
		public void Consume(Character character)
		{
			Consume(character, (RequirementBase)null);
		}
		public abstract void Consume(Character character, RequirementBase baseRequired);
	}
	/// <summary>
	/// A set of alternatives sharing one `groupName`. Members are kept sorted by `orderInGroup`, so
	/// earlier members win when several pass.
	/// </summary>
	public class RequirementGroup
	{
		public string groupName;
		public List<RequirementBase> requirements = new List<RequirementBase>();

		public string GetDescription(Character character)
		{
			for (int a = 0; a < this.requirements.Count; a++)
			{
				RequirementBase required = this.requirements[a];
				if (required.IsSatisfied(character))
					return required.GetDescription(character);
			}
			// With no member satisfied, the first member's description is shown. `AddGroup` always
			// adds a member, so `requirements[0]` exists for groups it builds.
			return this.requirements[0].GetDescription(character);
		}
		public bool IsSatisfied(Character character)
		{
			for (int a = 0; a < this.requirements.Count; a++)
			{
				RequirementBase required = this.requirements[a];
				if (required.IsSatisfied(character))
					return true;
			}
			return false;
		}
		public void Consume(Character character)
		{
			// Spends only the first satisfied member in sorted order, and spends nothing when none
			// passes.
			for (int a = 0; a < this.requirements.Count; a++)
			{
				RequirementBase required = this.requirements[a];
				if (required.IsSatisfied(character))
				{
					required.Consume(character);
					return;
				}
			}
		}
		public void SortRequirements()
		{
			this.requirements.Sort(CompareRequirement);
		}
		private int CompareRequirement(RequirementBase r1, RequirementBase r2)
		{
			// Sorts ascending. For example, orders 2 and 5 give -3, so the member with order 2
			// comes first.
			return r1.orderInGroup - r2.orderInGroup;
		}
	}
	[System.Serializable]
	public class Requirements : IDataContainer
	{
		public List<ItemRequirement> itemList = new List<ItemRequirement>();
		public List<FactorRequirement> factorList = new List<FactorRequirement>();
		public List<SkillRequirement> skillList = new List<SkillRequirement>();

		/// <summary>
		/// Not serialized; built only by `CheckSetup`.
		/// </summary>
		[System.NonSerialized]
		public List<RequirementGroup> groupList = new List<RequirementGroup>();
		[System.NonSerialized]
		public List<RequirementBase> allRequirements = new List<RequirementBase>();

		[DataObservable]
		public virtual string description
		{
			get { return GetDescription(D.selfCharacter, null); }
		}
		[DataObservable]
		public virtual bool isSatisfied
		{
			get { return IsSatisfied(D.selfCharacter, null); }
		}

		/// <summary>
		/// Set once, so entries added to the three lists after the first setup are never picked up.
		/// </summary>
		[System.NonSerialized]
		private bool mIsSetup = false;
		public void CheckSetup()
		{
			if (this.mIsSetup) return;

			this.mIsSetup = true;

			// Items, then factors, then skills: this order decides the check order and the line
			// order of the description.
			for (int a = 0; a < this.itemList.Count; a++)
			{
				ItemRequirement requirement = this.itemList[a];
				this.allRequirements.Add(requirement);

				if (requirement.isGroup)
					AddGroup(requirement);
			}
			for (int a = 0; a < this.factorList.Count; a++)
			{
				FactorRequirement requirement = this.factorList[a];
				this.allRequirements.Add(requirement);

				if (requirement.isGroup)
					AddGroup(requirement);
			}
			for (int a = 0; a < this.skillList.Count; a++)
			{
				SkillRequirement requirement = this.skillList[a];
				this.allRequirements.Add(requirement);

				if (requirement.isGroup)
					AddGroup(requirement);
			}
		}
		/// <summary>
		/// Finds the group by exact name with a linear scan and creates it on first use. It
		/// re-sorts after every addition so the order holds while the group is being built.
		/// </summary>
		private void AddGroup(RequirementBase requirement)
		{
			RequirementGroup targetGroup = null;
			for (int a = 0; a < this.groupList.Count; a++)
			{
				if (this.groupList[a].groupName == requirement.groupName)
				{
					targetGroup = this.groupList[a];
					break;
				}
			}
			if (targetGroup == null)
			{
				targetGroup = new RequirementGroup();
				targetGroup.groupName = requirement.groupName;
				this.groupList.Add(targetGroup);
			}
			targetGroup.requirements.Add(requirement);
			targetGroup.SortRequirements();
		}

		public virtual string GetDescription(Character character, Requirements consumedRequirements)
		{
			CheckSetup();
			// A null character gives an empty string, but setup still runs first.
			if (!character) return string.Empty;

			string result = string.Empty;
			// Group lines come first, then ungrouped entries, joined by newlines. A separator is
			// added only once the result is non-empty.
			for (int a = 0; a < this.groupList.Count; a++)
			{
				RequirementGroup group = this.groupList[a];

				if (!string.IsNullOrEmpty(result)) result += "\n";

				result += group.GetDescription(character);
			}
			for (int a = 0; a < this.allRequirements.Count; a++)
			{
				RequirementBase requirement = this.allRequirements[a];
				if (requirement.isGroup) continue;

				if (!string.IsNullOrEmpty(result)) result += "\n";

				result += requirement.GetDescription(character, consumedRequirements);
			}
			return result;
		}
		public virtual bool IsSatisfied(Character character, Requirements consumedRequirements = null)
		{
			CheckSetup();
			if (!character) return false;

			// Groups are checked without `consumedRequirements`; only ungrouped entries use the
			// pairing.
			for (int a = 0; a < this.groupList.Count; a++)
			{
				RequirementGroup group = this.groupList[a];
				if (!group.IsSatisfied(character))
					return false;
			}
			for (int a = 0; a < this.allRequirements.Count; a++)
			{
				RequirementBase requirement = this.allRequirements[a];
				if (requirement.isGroup) continue;

				if (!requirement.IsSatisfied(character, consumedRequirements))
					return false;
			}
			return true;
		}
		/// <summary>
		/// Spends without checking `IsSatisfied` first. A group whose members all fail spends
		/// nothing.
		/// </summary>
		public virtual void Consume(Character character, Requirements consumedRequirements = null)
		{
			CheckSetup();
			if (!character) return;

			for (int a = 0; a < this.groupList.Count; a++)
			{
				RequirementGroup group = this.groupList[a];
				group.Consume(character);
			}
			for (int a = 0; a < this.allRequirements.Count; a++)
			{
				RequirementBase requirement = this.allRequirements[a];
				if (requirement.isGroup) continue;

				requirement.Consume(character, consumedRequirements);
			}
		}
	}
	/// <summary>
	/// Met when the character owns a usable instance of the skill whose cooldown has passed.
	/// Spending it starts that cooldown.
	/// </summary>
	[System.Serializable]
	public class SkillRequirement : RequirementBase
	{
		[Template(typeof(Skill))]
		public Skill skill;

		/// <summary>
		/// `_baseRequirement` is only passed on to `IsSatisfied`, which does not read it. The
		/// unsatisfied wording is chosen from `D.selfCharacter`'s skill instance: "no skill" when
		/// it is missing or unusable, otherwise the cooldown text with the remaining time.
		/// </summary>
		public override string GetDescription(Character character, RequirementBase _baseRequirement)
		{
			if (!this.skill) return string.Empty;
			if (this.IsSatisfied(character, _baseRequirement))
				return LocalizationManager.instance.FormatLocalized("Requirement/Skill/Satisfied", this.skill.templateName);

			Skill characterSkill = D.selfCharacter ? D.selfCharacter.GetSkillInstance<Skill>(this.skill.templateId) : null;
			if (!characterSkill || !characterSkill.isUsable)
				return LocalizationManager.instance.FormatLocalized("Requirement/Skill/Unsatisfied_NoSkill", this.skill.templateName);
			else
				return LocalizationManager.instance.FormatLocalized("Requirement/Skill/Unsatisfied_CoolTime", this.skill.templateName, characterSkill.coolTimer.timer.remainTime.ToString());
		}

		public override bool IsSameAs(RequirementBase _requirement)
		{
			SkillRequirement requirement = _requirement as SkillRequirement;
			// Two skill requirements match only when they reference the same skill object.
			return requirement != null && requirement.skill == this.skill;
		}

		public override bool IsSatisfied(Character character, RequirementBase _baseRequirement)
		{
			if (!character) return false;
			// A null character fails before this line, so an unset skill passes only for a real
			// character.
			if (!this.skill) return true;

			Skill characterSkill = character ? character.GetSkillInstance<Skill>(this.skill.templateId) : null;
			if (!characterSkill || !characterSkill.isUsable)
				return false;

			return characterSkill.passedCoolTime;
		}

		public override void Consume(Character character, RequirementBase _baseRequirement)
		{
			// Does nothing when the character, the skill or its instance is missing.
			Skill characterSkill = character && this.skill ? character.GetSkillInstance<Skill>(this.skill.templateId) : null;
			if (characterSkill)
				characterSkill.PlayCoolTime();
		}
	}
}
