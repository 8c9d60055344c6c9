/*
 * Holds per-factor upgrade requirement tables for a dungeon office and looks them up by factor and
 * zero-based upgrade level. Setup, which the editor button runs, regenerates every table from a
 * base item and a per-level increment. GetFactorLevelRequirements builds a factor-to-table
 * dictionary on its first call and reuses it after that.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
public class DungeonOfficeRequirements : MonoBehaviour
{
	[EditorButton("Setup")]
	public bool setup;

	[System.Serializable]
	public class FactorLevelRequirements : Requirements
	{
		[DataObservable]
		public int monsterPoint;
	}

	[System.Serializable]
	public class FactorRequirements
	{
		public DungeonOfficeFactor factor;
		public int deltaCount;
		public List<FactorLevelRequirements> levelRequirements = new List<FactorLevelRequirements>();
		public ItemReferer baseItemRef = new ItemReferer();
		public int maxLevel = 5;

		public void Setup()
		{
			// The table is rebuilt from scratch, so any hand edits to levelRequirements are lost.
			levelRequirements.Clear();

			for (int ii = 0; ii < maxLevel; ++ii)
			{
				var levelRequirement = new FactorLevelRequirements();
				// Level ii costs baseItemRef.itemCount + deltaCount * ii. For example, base 10 and
				// delta 5 with maxLevel 5 give 10, 15, 20, 25, 30.
				levelRequirement.itemList.Add(new ItemRequirement(baseItemRef.templateGuid, baseItemRef.itemCount + deltaCount * ii));
				// Monster points grow by two per level: 2, 4, 6 and so on.
				levelRequirement.monsterPoint = (ii + 1) * 2;
				levelRequirements.Add(levelRequirement);
			}
		}

		public FactorLevelRequirements GetLevelRequirements(int upgradeLevel)
		{
			// A level past the last generated entry yields null, the same as an empty table.
			if (levelRequirements.Count == 0 || upgradeLevel >= levelRequirements.Count)
			{
				return null;
			}

			return levelRequirements[upgradeLevel];
		}
	}

	public List<FactorRequirements> requirements = new List<FactorRequirements>();
	
	public void Setup()
	{
		foreach (var requirement in requirements)
		{
			requirement.Setup();
		}
	}

	[System.NonSerialized]
	private bool mBuiltDict = false;

	private Dictionary<DungeonOfficeFactor, FactorRequirements> mRequirementsDict = new Dictionary<DungeonOfficeFactor, FactorRequirements>();

	private void CheckBuildDict()
	{
		// The dictionary is built once, so factors added to requirements after the first lookup
		// are not seen.
		if (mBuiltDict)
			return;

		mBuiltDict = true;
		mRequirementsDict.Clear();
		foreach (var requirement in requirements)
		{
			// Each factor must appear once in requirements, because Dictionary.Add throws on a
			// repeated key.
			mRequirementsDict.Add(requirement.factor, requirement);
		}
	}

	public FactorLevelRequirements GetFactorLevelRequirements(DungeonOfficeFactor factor, int upgradeLevel)
	{
		CheckBuildDict();

		FactorRequirements factorRequirements;
		if (!mRequirementsDict.TryGetValue(factor, out factorRequirements))
		{
			return null;
		}

		return factorRequirements.GetLevelRequirements(upgradeLevel);
	}
}
}
