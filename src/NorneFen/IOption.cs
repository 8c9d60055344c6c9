/*
 * Declares a settings entry as an observable data container that has an int order, a value type
 * and a list of selectable values.
 */
using UnityEngine;

//============================================================
namespace NorneFen
    {
        public interface IOption : IDataContainer
        {
            [DataObservable]
            string optionName { get; }
            [DataObservable]
            bool isVisible { get; }
            int optionOrder { get; }
            [DataObservable]
            OptionValueType valueType { get; }
            /// <summary>
            /// The setter takes any object, and nothing in this interface checks it against
            /// valueType.
            /// </summary>
            [DataObservable]
            object optionValue { get; set; }
            object[] selectionValues { get; }
        }
    }
