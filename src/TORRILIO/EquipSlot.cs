/*
 * Equipment slots numbered LeftHand 0 to Rune 13; None is 100, outside that range.
 */
namespace TORRILIO
{
	public enum EquipSlot
	{
		LeftHand = 0, 
		RightHand,
		Body,
		Head,
		Boots,
		Gloves,
		Cloak,
		Neck,
		Ring1,
		Ring2,
		Belt,
		Pet,
		TShirt,
		Rune,
		None = 100,
	}
}
