/*
 * Style keys, numbered Box 0 to ToolbarTextField 9, that IConsoleEnvironment.GetStyle turns into
 * GUIStyle values.
 */
using System;

namespace Pelnevel.Console
{
	public enum GConsoleStyle
	{
		Box,
		Toogle,
		Label,
		MiniLabel,
		RighAlignLabel,
		MiniButton,
		Toolbar,
		ToolbarPopup,
		ToolbarButton,
		ToolbarTextField,
	}
}
