using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI
{
	/// <summary>
	/// Input dialog for a bug report, with a field for the sender's email beside the report text.
	/// </summary>
	public class DlgBugReport : DlgInput
	{
		public InputField emailField;

		public string email
		{
			get { return emailField ? emailField.text : string.Empty; }
			set
			{
				if (emailField)
					emailField.text = value;
			}
		}
	}
}
