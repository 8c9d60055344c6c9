/*
 * Declares a receiver for data changes that is told which container changed, the data's name, its
 * new value and its type.
 */
using System;
using NorneFen.Network;

namespace NorneFen
{
    //============================================================
    public interface IDataObserver
    {
        bool debug { get; }

        /// <summary>
        /// The separate Type argument carries the data's type, which dataValue alone can't give
        /// when it is null.
        /// </summary>
        void OnUpdateData(IDataContainer container, string dataName, object dataValue, Type dataType);
    }
}
