/*
 * Plays a clone of an FXSet prefab on demand or on Awake. The clone is positioned by fxSlots when
 * those are assigned, and otherwise by parent, attach and offset with identity rotation. PlayFX
 * takes a plain Object, checks that it is a GameObject carrying an FXSet, and logs an error and
 * returns if either check fails.
 */
using NorneFen;
using UnityEngine;

namespace NorneFen.FX
{
    public class FXPlayer : MonoBehaviour
    {
        [EditorButton("Play", "", "", false, 0f, true, true)]
        public bool play = false;
        public bool playOnAwake = false;
        public FXSlots fxSlots = null;

        [Description("parent, attach, offset is used when fxSlots is null")]
        public Transform parent = null;
        public bool attach = false;
        public Vector3 offset = Vector3.zero;

        public FXSet fxSet = null;

        public void Play()
        {
            // Passes the GameObject so that both entry points share PlayFX's validation and its
            // lookup of FXSet.
            if (fxSet) PlayFX(fxSet.gameObject);
        }

        protected virtual void Awake()
        {
            if (playOnAwake) Play();
        }

        public void PlayFX(Object fxSetObject)
        {
            var fxSetGo = fxSetObject as GameObject;
            if (!fxSetGo)
            {
                LogMon.LogError("FXPlayer.PlayFX() error : fxSetObject is not GameObject !!!", fxSetObject);
                return;
            }
            var fxSetPrefab = fxSetGo.GetComponent<FXSet>();
            if (!fxSetPrefab)
            {
                LogMon.LogError("FXPlayer.PlayFX() error : can't find FXSet at prefab (" + fxSetGo.name + ") !!!", fxSetGo);
                return;
            }

            if (fxSlots) fxSetPrefab.PlayClone(fxSlots, null, null);
            else fxSetPrefab.PlayClone(parent, attach, offset, Quaternion.identity, null, null, null);
        }
    }
}
