using UnityEngine;
using System.Collections.Generic;
using NorneFen;

namespace TORRILIO
{
	[System.Serializable]
	public class PetFactor
	{
		public Factor factor;		// 적용할 Factor

		public int petGeneration;	// 해당 Factor가 적용되는 펫의 세대
		public float valuePerLevel;		// 레벨당 증가하는 수치

		public bool useStaveValue;			// 굶주림이 0일때 고정 수치를 사용할지
		public float starveValue;			// 굶주림이 0일때 적용할 수치

		public List<float> initValueGrade = new List<float>();

		// MEMO : 특정 세대 펫 Factor 공식 - 기본 프리팹 할당값 + ((펫의 레벨 - 1) * 각 세대별  Factor값)

		public void ApplyFactor(Pet pet)
		{
			// Rules for a later generation than the pet's are skipped entirely.
			if (pet.petGeneration < petGeneration)
				return;

			int petLevel = pet.petLevel;
			// For an earlier-generation rule the pet has already passed that generation, so the
			// full max level of that generation is used instead of the current level.
			if (pet.petGeneration > petGeneration)
				petLevel = pet.GetPetMaxLevel(petGeneration);

			// Hunger
			if (useStaveValue && pet.petHunger == 0)
			{
				pet.baseSkillValueContainer.SetValue(factor, starveValue);
					
				return;
			}
			else
			{
				int petSkillTypeIndex = (bool)FactorManager.instance ? FactorManager.instance.GetPetSkillTypeIndex(pet.petSkillType) : 0;
				// The clamp keeps the index within the list, so an out-of-range skill type uses
				// the last grade; an empty list still throws.
				float initValue = initValueGrade[Mathf.Clamp(petSkillTypeIndex, 0, initValueGrade.Count - 1)];

				// At level 1 only the initial value applies, e.g. 10 + 2 * (5 - 1) = 18 at level
				// 5.
				pet.baseSkillValueContainer.SetValue(factor, initValue + (valuePerLevel * (petLevel - 1)));
			}
		}
	}

	[System.Serializable]
	public class PetFactors
	{
		public List<PetFactor> petFactorList = new List<PetFactor>();

		public void ApplyFactor(Pet pet)
		{
			// Cleared first so values from a previous application or removed rules do not remain.
			pet.baseSkillValueContainer.Reset();

			for (int i = 0; i < petFactorList.Count; i++)
				petFactorList[i].ApplyFactor(pet);
		}
	}
}
