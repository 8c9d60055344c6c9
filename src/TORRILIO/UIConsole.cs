/*
 * Game-specific console view that adds nothing to the library console beyond its own type.
 */
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using NorneFen.Grid;
using NorneFen.SNS;
using UnityEngine;

namespace TORRILIO
{
	public class UIConsole : NorneFen.UI.UIConsole
	{
		#region Constructor

		public UIConsole() : base()
		{
		}

		#endregion
	}
}
