/*
 * Grades numbered C 1 through SS 5; None 0 and Max 6 bracket them.
 */
namespace TORRILIO
{
	public enum ItemGrade
	{
		None = 0,
		C,
		B,
		A,
		S,
		SS,
		Max,
	}   
}
