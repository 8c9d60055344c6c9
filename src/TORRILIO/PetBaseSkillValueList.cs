using System;
using System.Collections.Generic;

namespace TORRILIO
{
	/// <summary>
	/// The base skill values of one pet skill, one container to a skill level.
	/// </summary>
	[Serializable]
	public class PetBaseSkillValueList
	{
		public List<PetBaseSkillValueContainer> levels = new List<PetBaseSkillValueContainer>();
	}
}
