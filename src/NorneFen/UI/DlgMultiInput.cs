using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI
{
	/// <summary>
	/// Common dialog with several input fields, read in list order.
	/// </summary>
	public class DlgMultiInput : DlgCommon
	{
		public List<InputField> inputFields = new List<InputField>();
	}
}
