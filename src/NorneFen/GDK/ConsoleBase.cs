/*
 * Serializable console descriptors that carry only a name; ConsoleSimple sets it in its
 * constructor.
 */
using System;

namespace NorneFen.GDK
{
    [Serializable]
    public class ConsoleBase : IDataContainer
    {
        public string consoleName;
    }

    [Serializable]
    public class ConsoleSimple : ConsoleBase
    {
        public ConsoleSimple(string name)
        {
            consoleName = name;
        }
    }
}
