/*
 * UI template reference that shows a Character, using the base class's separate template and
 * instance slots. The character setter routes a value by its instanceId, where Guid.Empty means a
 * template, and the getter prefers the instance. Whenever the base reports an instance or template
 * change, the override drops any display-name override, publishes character and displayName, and
 * reruns OnChangeCharacter to place the character in the matching slot.
 */
using UnityEngine;
using NorneFen.UI;
using System;

namespace NorneFen.GDK
{
    public class UICharacter : UITemplateRef
    {
        string mDisplayName;

        public UICharacter() { }

        [DataObservable]
        public Character character
        {
            get
            {
                Character instance = this.instance as Character;

                if (instance)
                    return instance;

                Character template = this.template as Character;

                if (template)
                    return template;

                return null;
            }

            set
            {
                // Null clears both slots; otherwise the other slot is nulled first, so at most one
                // slot is set afterwards.
                if (!value)
                {
                    template = value;
                    instance = value;
                }
                else if (value.instanceId == Guid.Empty)
                {
                    instance = null;
                    template = value;
                }
                else
                {
                    template = null;
                    instance = value;
                }
            }
        }

        [DataObservable]
        public string displayName
        {
            // A name set through the setter wins; otherwise the character's displayName is used,
            // or an empty string when there is no character.
            get { return !string.IsNullOrEmpty(mDisplayName) ? mDisplayName : character ? character.displayName : string.Empty; }

            set
            {
                mDisplayName = value;

                this.UpdateData("displayName", displayName);
            }
        }

        protected virtual void OnChangeCharacter()
        {
            if (!character)
            {
                instance = null;
                template = null;
            }
            else if (character.instanceId == Guid.Empty)
            {
                instance = null;
                template = character;
            }
            else
            {
                instance = character;
                template = null;
            }
        }

        protected override void OnChangeInstance()
        {
            base.OnChangeInstance();

            // Any instance change drops the explicit display name, so displayName falls back to
            // the character's own.
            mDisplayName = string.Empty;

            this.UpdateData("character", character);
            this.UpdateData("displayName", displayName);

            OnChangeCharacter();
        }

        protected override void OnChangeTemplate()
        {
            base.OnChangeTemplate();

            mDisplayName = string.Empty;

            this.UpdateData("character", character);
            this.UpdateData("displayName", displayName);

            OnChangeCharacter();
        }
    }
}
