/*
 * One toggle in the preset picker: each widget shows its preset's name and level, the static
 * selectedPreset tracks the widget whose toggle is on, and ConfirmSelection hands that widget's
 * index to DemoLogic, which ends the wait in ProcessSelectCharacter.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

namespace TORRILIO
{
    public class UIDemoPreset : MonoBehaviour
    {
        /// <summary>
        /// Shared by all widgets, so at most one is remembered as selected.
        /// </summary>
        public static UIDemoPreset selectedPreset;

        public int presetIndex;

        public Text presetName;

        public Text presetDesc;

        public Toggle togglePreset;

        public List<GameObject> toggleObjects = new List<GameObject>();

        protected DemoLogic mDemoLogic;

        protected DemoPreset mPreset;

        protected virtual IEnumerator Start()
        {
            mDemoLogic = SceneLogic.instance as DemoLogic;

            // Widgets with no DemoLogic, or whose index has no preset, hide themselves.
            if (!mDemoLogic || presetIndex >= mDemoLogic.demoPresetList.Count)
            {
                gameObject.SetActive(false);
                yield break;
            }

            mPreset = mDemoLogic.demoPresetList[presetIndex];

            if (presetName)
            {
                // A preset at level 5 shows its localized name, then Lv. 5 on a second line.
                presetName.text = NorneFen.LocalizationManager.instance.Get(mPreset.characterName) + "\nLv. " + mPreset.level;
            }

            OnChangeSelection();

            while (!mDemoLogic.needSelectCharacter)
                yield return null;
        }

        public void OnChangeSelection()
        {
            if (!togglePreset || mDemoLogic == null) return;

            if (togglePreset.isOn)
            {
                selectedPreset = this;

                if (presetDesc)
                {
                    presetDesc.text = NorneFen.LocalizationManager.instance.Get(mPreset.description);
                }
            }
            else if (selectedPreset == this)
                selectedPreset = null;

            for (int i = 0; i < toggleObjects.Count; ++i)
            {
                if (!toggleObjects[i]) continue;

                toggleObjects[i].gameObject.SetActive(togglePreset.isOn);
            }
        }

        public void ConfirmSelection()
        {
            if (selectedPreset)
            {
                // With no selection nothing is written and DemoLogic keeps waiting.
                mDemoLogic.selectedPreset = selectedPreset.presetIndex;
            }
        }
    }
}
