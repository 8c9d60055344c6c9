/*
 * Holds an observable Buffs and receives OnAddedBuff and OnRemovedBuff for each buff.
 */
namespace NorneFen.GDK
{
	public interface IBuffsContainer
	{
		[DataObservable]
		Buffs buffs { get; }
		
		void OnAddedBuff(IBuff buff);
		void OnRemovedBuff(IBuff buff);
	}
}
