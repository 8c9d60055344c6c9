/*
 * Sides are numbered clockwise, from Up at 0 to Left at 3.
 */
namespace NorneFen.Nodes
{
	public enum NodeSide
	{
		Up = 0,
		Right = 1,
		Down = 2,
		Left = 3,
	}
}
