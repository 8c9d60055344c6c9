/*
 * Draws its key choices from DataManager's GetDataConverters, as used by
 * DataAction.dataConverters.
 */
namespace NorneFen
{
    public class DataConverterAttribute : KeySelectionAttribute
    {
        public DataConverterAttribute()
            : base(typeof(DataManager), "GetDataConverters", false, true)
        {
        }
    }
}
