/*
 * Gold rank categories numbered 0 to 3, and operation codes Start 1, GetRank 2, Update 3.
 */
namespace TORRILIO
{
	public enum GoldRankType
	{
		None,
		Hunting,
		PK,
		Hunting_PK,        
	}
	
	public enum GoldRankOp
	{
		Start = 1,
		GetRank,
		Update,
	}
}
