/*
 * Declares hooks that prepare serialization for a tag and parse one named configuration value for
 * a tag, returning a bool.
 */
using System;

namespace NorneFen
{
    //============================================================
    public interface ISerializableContainer
    {
        void PrepareSerialze(String tag);
        bool ParseCustomConfiguration(String configName, String configValue, String tag);
    }
}
