/*
 * Skill widget that retypes the library skill as the game's Skill and offers UpgradeSkill, which a
 * button wired in the inspector calls.
 */
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
	public class UISkill : NorneFen.UI.UISkill
	{
		[DataObservable]
		new public Skill skill
		{
			get { return base.skill as Skill; }
			set { base.skill = value; }
		}

		///////////////////////////////////////////////////////////////////////////////
		// functions

		// inspector에서 연결해서 스킬 레벨업을 수행합니다.
		public void UpgradeSkill()
		{
			skill.UpgradeLevel();
		}
	}
}
