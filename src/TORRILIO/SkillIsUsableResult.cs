namespace TORRILIO
{
	/// <summary>
	/// The answer of Skill.ProcessIsUsable, filled in by the coroutine for its caller.
	/// </summary>
	public class SkillIsUsableResult
	{
		public bool isUsable;
	}
}
