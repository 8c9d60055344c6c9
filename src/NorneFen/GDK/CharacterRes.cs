/*
 * Component holding one Character; assigning a different character refreshes it through
 * UpdateData, then notifies subclasses through OnChangeCharacter with the previous value.
 */
using System;
using UnityEngine;

namespace NorneFen.GDK
{
    [Serializable]
    public class CharacterResRef : ResourceRef<CharacterRes> { }

    [AddComponentMenu("NorneFen/NorneFen.GDK.CharacterRes")]
    public class CharacterRes : DataContainer
    {
        Character mCharacter;

        public virtual Character characterBase
        {
            set
            {
                // Reassigning the same character is a no-op, so neither UpdateData nor
                // OnChangeCharacter runs.
                if (mCharacter == value)
                    return;

                Character oldCharacter = mCharacter;

                mCharacter = value;

                if (mCharacter)
                    mCharacter.UpdateData();

                OnChangeCharacter(oldCharacter);
            }

            get { return mCharacter; }
        }

        protected virtual void OnChangeCharacter(Character oldCharacter) { }
    }
}
