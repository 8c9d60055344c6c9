/*
 * Console item that carries a sprite instead of text. Text always reads as empty and ignores
 * writes, and assigning a sprite stamps updatedTime with the current Time.time. Clear resets the
 * consoles set, sequence, sprite and time so the item can be reused.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen.GDK
{
    public class ConsoleItemSprite : IConsoleItem
    {
        [SerializeField]
        Sprite _sprite;

        public ConsoleItemSprite(Sprite sprite)
        {
            this.sprite = sprite;
        }

        HashSet<string> mConsoles = new HashSet<string>();

        public HashSet<string> consoles
        {
            get { return mConsoles; }
        }

        public int sequence
        {
            get;
            set;
        }

        public string text
        {
            get { return string.Empty; }
            set { }
        }

        float _updatedTime;

        public virtual Sprite sprite
        {
            get => _sprite;

            set
            {
                _sprite = value;

                updatedTime = Time.time;
            }
        }

        public virtual float updatedTime
        {
            get { return _updatedTime; }

            set
            {
                _updatedTime = value;
            }
        }

        public virtual void Clear()
        {
            mConsoles.Clear();

            sequence = 0;
            sprite = null;

            // The sprite setter stamped updatedTime just above, so it is zeroed again here.
            _updatedTime = 0f;
        }
    }
}
