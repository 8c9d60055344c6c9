/*
 * One selectable value of an option, created by UIOption with its optionName and its value as
 * text. Selecting it parses the text for the option's value type and assigns the result.
 */
using UnityEngine;
using NorneFen.UI;

namespace NorneFen
{
    public class UIOptionItem : UIOption
    {
        #region DataBinding
        public string optionValue = string.Empty;
        #endregion

        #region DataFunction Method
        [DataFunction]
        public virtual void SelectItem()
        {
            if (option == null) return;

            switch (option.valueType)
            {
                case OptionValueType.Boolean: 
                    bool bool_result;
                    // Text that fails to parse, such as "yes" for a Boolean, leaves the value
                    // unchanged, but UpdateData below still runs.
                    if (bool.TryParse(optionValue, out bool_result)) 
                        option.optionValue = bool_result;
                    break;
                case OptionValueType.Float: 
                    float float_result;
                    if (float.TryParse(optionValue, out float_result)) 
                        option.optionValue = float_result;
                    break;
                case OptionValueType.Int: 
                    int int_result;
                    if (int.TryParse(optionValue, out int_result)) 
                        option.optionValue = int_result;
                    break;
                case OptionValueType.String: 
                    option.optionValue = optionValue;
                    break;
            }
            // Runs for every value type, publishing whatever value the option holds after the
            // switch.
            option.UpdateData("optionValue", option.optionValue);
        }
        #endregion
    }
}
