/*
 * Declares input managers that track one hover object and a group of selected objects. The
 * non-generic base uses InputObjectBase throughout, so code can handle any manager without knowing
 * its item type. The generic form adds versions typed to T.
 */
using UnityEngine;

namespace NorneFen
{
    //============================================================
    public interface IInputManagerBase
    {
        InputObjectBase _hoverObject { get; }
        void _AddSelectedObject(InputObjectBase inputObject);
        void _RemoveSelectedObject(InputObjectBase inputObject);
        void ClearSelectedObjects();
        void ClearWithoutHoverObject();
    }
    //============================================================
    public interface IInputManagerGeneric<T> : IInputManagerBase where T : InputObjectBase
    {
        /// <summary>
        /// Unlike _hoverObject on the base, this typed property can also be set.
        /// </summary>
        T hoverObject { get; set; }
        bool multipleSelection { get; }
        void AddSelectedObject(T inputObject);
        void RemoveSelectedObject(T inputObject);
    }
}
