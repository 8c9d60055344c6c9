/*
 * Text console item whose updatedTime changes on every text assignment and which Clear resets for
 * reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
    public class ConsoleItemText : IConsoleItem
    {
        [SerializeField]
        string _text = string.Empty;

        public ConsoleItemText() { }

        public ConsoleItemText(string text)
        {
            this.text = text;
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

        public Sprite sprite
        {
            get { return null; }

            set { }
        }

        float _updatedTime;

        public virtual string text
        {
            get => _text;

            set
            {
                _text = value;

                // The value is a random float between 0 and float.MaxValue, not a time, so
                // comparing it only shows that the text was reassigned.
                updatedTime = UnityEngine.Random.Range(0f, float.MaxValue);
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
            // _text is cleared through the field so the setter's updatedTime stamp is skipped; the
            // sprite setter ignores its value.
            _text = string.Empty;
            _updatedTime = 0f;
        }
    }
}
