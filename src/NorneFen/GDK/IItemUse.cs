/*
 * Data container with a validity flag and four bool availability flags.
 */
namespace NorneFen.GDK
{
    public interface IItemUse : IDataContainer
    {
        bool isValid { get; }

        bool inShop { get; }
        bool inExchange { get; }
        bool inDrop { get; }
        bool inReward { get; }
    }
}
