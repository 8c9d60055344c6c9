/*
 * Dialog that lists characters as cloned UICharacter entries and tracks which ones are selected.
 * AddCharacter records a character and, when a template exists, instantiates a cached copy wired
 * to OnClickCharacter; ClearCharacters unwires those copies and hands them back. Clicks feed
 * SelectCharacter, which updates selectedCharacterList by the toggle or multi-selection rule.
 * RefreshSelection then pushes the selected flag to every entry, and OnClickSelect raises
 * onSelection so listeners can read the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using NorneFen.UI;

namespace NorneFen.GDK
{
    public class UIDlgSelectCharacter : DlgCommon
    {
        public UICharacter uiTemplate;

        public bool multiSelection;
        public bool toggleSelection;
        
        [NonSerialized]
        public List<Character> selectedCharacterList = new List<Character>();

        public EventDelegates1<UIDlgSelectCharacter> onSelection = new EventDelegates1<UIDlgSelectCharacter>();

        protected List<Character> mCharacterList = new List<Character>();
        protected List<UICharacter> mUiCharacterList = new List<UICharacter>();

        protected override void Awake()
        {
            base.Awake();

            // The template itself stays hidden; only its instantiated copies are shown.
            if (uiTemplate)
                uiTemplate.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ClearCharacters();
        }

        public void AddCharacter(Character character)
        {
            mCharacterList.Add(character);

            // Without a template, the character is still recorded but gets no UI entry.
            if (!uiTemplate)
                return;

            UICharacter uiCharacter = ObjectCacheManager.instance.InstantiateComponent<UICharacter>(uiTemplate, null, true);

            uiCharacter.onClickTemplate.Add(OnClickCharacter);
            uiCharacter.character = character;
            uiCharacter.gameObject.SetActive(true);

            mUiCharacterList.Add(uiCharacter);
        }

        public void ClearCharacters()
        {
            for (int i = 0; i < mUiCharacterList.Count; i++)
            {
                UICharacter uiCharacter = mUiCharacterList[i];

                uiCharacter.onClickTemplate.Remove(OnClickCharacter);

                ObjectCacheManager.Destroy(uiCharacter.gameObject);
            }

            mUiCharacterList.Clear();
            // selectedCharacterList is left as is, so selections survive a clear.
            mCharacterList.Clear();
        }

        void OnClickCharacter(UITemplateRef uiTemplate)
        {
            UICharacter uiCharacter = uiTemplate as UICharacter;

            // A sender that is not a UICharacter passes null on.
            SelectCharacter(uiCharacter ? uiCharacter.character : null);
        }

        public void SelectCharacter(Character character)
        {
            // Toggle mode flips membership regardless of multiSelection. Otherwise an already
            // selected character stays selected, and a new one replaces the selection unless
            // multiSelection is set; for example, selecting B after A gives [B] in single mode and
            // [A, B] in multi mode.
            if (toggleSelection)
            {
                if (selectedCharacterList.Contains(character))
                    selectedCharacterList.Remove(character);
                else
                    selectedCharacterList.Add(character);
            }
            else if (!selectedCharacterList.Contains(character))
            {
                if (!multiSelection)
                    selectedCharacterList.Clear();

                selectedCharacterList.Add(character);
            }

            RefreshSelection();
        }

        public void RefreshSelection()
        {
            for (int i = 0; i < mUiCharacterList.Count; i++)
            {
                UICharacter uiTemplate = mUiCharacterList[i];

                uiTemplate.isSelected = IsSelectedCharacter(uiTemplate.character);
            }
        }

        public bool IsSelectedCharacter(Character character)
        {
            return selectedCharacterList.Contains(character);
        }

        public void OnClickSelect()
        {
            onSelection.Invoke(this);
        }
    }
}
