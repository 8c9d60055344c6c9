/*
 * Declares an item picked by a string key that holds an untyped object value, which callers cast
 * themselves.
 */
namespace NorneFen
{
    //============================================================
    public interface IKeySelection
    {
        string selectionKey { get; }
        object selectionValue { get; }
    }
}
