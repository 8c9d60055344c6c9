/*
 * Lists policies for choosing a stored value. Max is 4, one more than MinValue, the last policy
 * before it.
 */
namespace NorneFen
{
    //============================================================
    public enum DataStoragePolicy
    {
        None = 0,
        LastSaved = 1,
        MaxValue = 2,
        MinValue = 3,
        Max = 4,
    }
}
