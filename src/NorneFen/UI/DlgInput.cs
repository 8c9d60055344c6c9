using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI
{
	/// <summary>
	/// Common dialog with one input field.
	/// </summary>
	public class DlgInput : DlgCommon
	{
		public InputField inputField;

		public string inputText
		{
			get { return inputField ? inputField.text : string.Empty; }
			set
			{
				if (inputField)
					inputField.text = value;
			}
		}

		/// <summary>
		/// Checks each typed character; returning '\0' rejects it.
		/// </summary>
		public InputField.OnValidateInput onValidateInput
		{
			get { return inputField ? inputField.onValidateInput : null; }
			set
			{
				if (inputField)
					inputField.onValidateInput = value;
			}
		}
	}
}
