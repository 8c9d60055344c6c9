/*
 * Four slots 0 to 3; Max is 4, the slot count, and None is 100.
 */
namespace TORRILIO
{
	public enum SkillSlot
	{
		Slot_0 = 0,
		Slot_1,
		Slot_2,
		Slot_3,
		Max,
		None = 100,
	}
}
