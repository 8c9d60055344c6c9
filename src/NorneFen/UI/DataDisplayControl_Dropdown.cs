/*
 * Binds a Unity Dropdown to observed data in one of two modes. Value mode selects the option that
 * matches the data, and Options mode rebuilds the option list from a list or array. After either
 * update a linked dependencyControl is refreshed, so a dropdown whose choices change can make
 * another dropdown re-read its data. User selections go back to the observer as the chosen
 * option's text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace NorneFen.UI
{
    public class DataDisplayControl_Dropdown : DataDisplayControl
    {
        public Dropdown dropdown;

        public enum ValueType
        {
            Value,
            Options,
        }

        public ValueType valueType = ValueType.Value;

        public DataDisplayControl_Dropdown dependencyControl = null;

        public override void EnableControls(bool enable)
        {
            base.EnableControls(enable);

            // Only Value mode toggles interactable, so a null value in Options mode leaves the
            // dropdown usable and its options unchanged.
            if (valueType == ValueType.Value && dropdown)
            {
                dropdown.interactable = enable;
            }
        }

        protected override void OnUpdateControl(object dataValue, System.Type dataType)
        {
            if (!dropdown)
            {
                return;
            }

            if (valueType == ValueType.Value)
            {
                // Sprites match by option image and anything else by its ToString() against option
                // text; the first match wins, and no match leaves the selection as it was.
                if (dataValue is Sprite)
                {
                    Sprite spr = dataValue as Sprite;
                    for (int i = 0; i < dropdown.options.Count; i++)
                    {
                        if (dropdown.options[i].image == spr)
                        {
                            dropdown.value = i;
                            break;
                        }
                    }
                }
                else
                {
                    string valueString = dataValue.ToString();
                    for (int i = 0; i < dropdown.options.Count; i++)
                    {
                        if (dropdown.options[i].text == valueString)
                        {
                            dropdown.value = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Options are cleared first, so data that is neither a list nor an array leaves
                // the dropdown empty.
                dropdown.ClearOptions();

                // Arrays are excluded here because they implement IList; they are handled in the
                // branch below.
                IList list = dataValue is System.Array ? null : dataValue as IList;
                if (list != null)
                {
                    if (list is List<Sprite>)
                    {
                        dropdown.AddOptions(list as List<Sprite>);
                    }
                    else if (list is List<string>)
                    {
                        dropdown.AddOptions(list as List<string>);
                    }
                    else
                    {
                        // Elements of any other list type are shown through ToString().
                        List<string> ls = new List<string>();
                        for (int i = 0; i < list.Count; i++)
                        {
                            ls.Add(list[i].ToString());
                        }
                        dropdown.AddOptions(ls);
                    }
                }
                else if(dataValue is System.Array)
                {
                    System.Array arr = dataValue as System.Array;
                    // dataType is the runtime type set by DataAction, so a Sprite[] value gives
                    // sprite options.
                    if (dataType.GetElementType() == typeof(Sprite))
                    {
                        List<Sprite> spriteList = new List<Sprite>();
                        for (int i = 0; i < arr.Length; i++)
                        {
                            spriteList.Add(arr.GetValue(i) as Sprite);
                        }
                        dropdown.AddOptions(spriteList);
                    }
                    else
                    {
                        List<string> ls = new List<string>();
                        for (int i = 0; i < arr.Length; i++)
                        {
                            ls.Add(arr.GetValue(i).ToString());
                        }
                        dropdown.AddOptions(ls);
                    }
                }
            }
            
            // change options相應
            if (dependencyControl)
            {
                dependencyControl.RefreshData();
            }
        }

        // UI Event
        public void OnChangeValue()
        {
            if (!dropdown || !dataObserver)
            {
                return;
            }

            if (dropdown.value >= 0)
            {
                // Only the option text is written back, so the observer receives a string even
                // when the options were built from sprites.
                dataObserver.SetDataValue(dropdown.options[dropdown.value].text);
            }
        }
    }
}
