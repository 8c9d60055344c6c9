/*
 * Lists a character's skills. Setting character clears the list and builds one UISkill per skill
 * instance from a hidden template, with the virtual IsInList as a filter. UISkill holds a single
 * Skill and refreshes its data bindings whenever that skill changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.UI
{
    using GDK = NorneFen.GDK;

    public class UIDlgSkillList : DlgCommon
    {
        public UISkill uiSkillTemplate;

        protected List<UISkill> mSkillList = new List<UISkill>();
        
        private GDK.Character mCharacter;

        [DataObservable]
        public GDK.Character character
        {
            get
            {
                return mCharacter;
            }
            set
            {
                if (mCharacter == value)
                {
                    return;
                }

                mCharacter = value;
                this.UpdateData("character", character);

                RefreshSkills();
            }
        }

        /// <summary>
        /// Override this to filter which skills are listed; by default every skill is included.
        /// </summary>
        protected virtual bool IsInList(GDK.Skill skill)
        {
            return true;
        }

        protected override void Awake()
        {
            base.Awake();

            if (uiSkillTemplate)
            {
                // The template is hidden so that only its clones appear.
                uiSkillTemplate.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearSkills();
        }

        public void ClearSkills()
        {
            foreach (var skill in mSkillList)
            {
                // While isDestroying is set, items are not destroyed one by one; the list is only
                // emptied.
                if (!isDestroying)
                {
                    UIManager.Destroy(skill.gameObject);
                }
            }
            mSkillList.Clear();
        }

        public void RefreshSkills()
        {
            // Every refresh starts from an empty list, so a null character leaves the dialog
            // empty.
            ClearSkills();

            if (!character)
            {
                return;
            }
            
            foreach (var skill in character.skillInstances)
            {
                // Null or destroyed skills, tested by Unity's bool conversion, and skills that
                // IsInList rejects get no item.
                if (!skill || !IsInList(skill))
                {
                    continue;
                }

                var skillItem = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<UISkill>(uiSkillTemplate);
                skillItem.gameObject.SetActive(true);
                
                skillItem.skill = skill;

                mSkillList.Add(skillItem);
            }
        }
    }

    [AddComponentMenu("NorneFen/NorneFen.GDK.UISkill")]
    public class UISkill : DataContainer
    {
        private GDK.Skill mSkill;

        [DataObservable]
        public GDK.Skill skill
        {
            get
            {
                return mSkill;
            }
            set
            {
                if (mSkill == value)
                {
                    return;
                }

                mSkill = value;

                // UpdateData with no field name refreshes every observable field, since the whole
                // skill changed.
                this.UpdateData();
            }
        }
    }
}
