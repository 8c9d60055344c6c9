/*
 * Ranks data visibility with values spaced ten apart, so numeric comparisons hold Private <
 * PublicFriends < PublicAll (0 < 10 < 20).
 */
namespace NorneFen
{
    //============================================================
    public enum DataAccessLevel
    {
        Private = 0,
        PublicFriends = 10,
        PublicAll = 20,
    }
}
