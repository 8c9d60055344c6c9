/*
 * Exposes Unity's quality level as a string option. It registers itself with OptionManager in
 * Awake and reports the name of the current quality level as its value. On assignment it finds the
 * matching name, applies that level and notifies the manager, so listeners refresh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
    public class Option_QualitySettings : MonoBehaviour, IOption, IDataContainer
    {
        [SerializeField]
        int _optionOrder = 0;
        public bool applyExpensiveChanges = false;
        List<object> mSelectionValues = new List<object>();

        #region Properties
        /// <summary>
        /// 옵션 표시 이름
        /// </summary>
        public virtual string optionName { get { return "QualitySettings"; } }
        /// <summary>
        /// 표시 여부
        /// </summary>
        public virtual bool isVisible { get { return true; } }
        /// <summary>
        /// 값 형식
        /// </summary>
        public OptionValueType valueType { get { return OptionValueType.String; } }
        /// <summary>
        /// 현재 품질 설정 이름
        /// </summary>
        public object optionValue
        {
            get { return QualitySettings.names[QualitySettings.GetQualityLevel()]; }
            set
            {
                // Matching is by exact name; an unknown name logs an error and leaves both the
                // quality level and the listeners untouched.
                for (int i = 0; i < QualitySettings.names.Length; ++i)
                {
                    if (QualitySettings.names[i] == value.ToString())
                    {
                        QualitySettings.SetQualityLevel(i, applyExpensiveChanges);

                        ManagerBase<OptionManager>.instance.ChangedOption(this);
                        return;
                    }
                }

                LogMon.LogError("OptionItem_QualitySettings.set_stringValue error : not quality setting name (" + value + ") in QualitySettings !!!");
            }
        }
        /// <summary>
        /// 선택 대상
        /// </summary>
        public object[] selectionValues
        {
            get 
            {
                // The list is rebuilt on every read and returned as a new array, so it follows the
                // current QualitySettings.names.
                mSelectionValues.Clear();
                for (int i = 0; i < QualitySettings.names.Length; ++i)
                    mSelectionValues.Add(QualitySettings.names[i]);

                return mSelectionValues.ToArray();
            }
        }
        /// <summary>
        /// 옵션 목록 순서
        /// </summary>
        public int optionOrder { get { return _optionOrder; } }
        #endregion
        /// <summary>
        /// Registration requires the OptionManager instance to exist when this Awake runs.
        /// </summary>
        protected virtual void Awake()
        {
            ManagerBase<OptionManager>.instance.AddOption(this);
        }
    }
}
