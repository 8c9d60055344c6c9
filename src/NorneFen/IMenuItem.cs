/*
 * Declares one menu entry as an observable data container. Its name, sprite and the visible,
 * enabled and submenu flags are observable, subMenuItems holds its children, and Setup and Execute
 * are its actions.
 */
using UnityEngine;
using System.Collections.Generic;

//============================================================
namespace NorneFen
    {
        public interface IMenuItem : IDataContainer
        {
            [DataObservable]
            string menuItemName { get; }
            [DataObservable]
            Sprite menuItemSprite { get; }
            [DataObservable]
            bool isVisible { get; }
            [DataObservable]
            bool isEnabled { get; }
            /// <summary>
            /// This flag is separate from subMenuItems, and nothing here ties it to that list's
            /// count.
            /// </summary>
            [DataObservable]
            bool hasSubMenu { get; }
            /// <summary>
            /// The only member with a setter, so callers can both mark the item dirty and clear it.
            /// </summary>
            bool isDirty { get; set; }
            List<IMenuItem> subMenuItems { get; }

            void Setup();
            void Execute();
        }
    }
