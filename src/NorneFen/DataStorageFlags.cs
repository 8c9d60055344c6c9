/*
 * Lists storage places for data. Max is 3, the same number as Local | Network (1 | 2).
 */
namespace NorneFen
{
    //============================================================
    public enum DataStorageFlags
    {
        None = 0,
        Local = 1,
        Network = 2,
        Max = 3,
    }
}
