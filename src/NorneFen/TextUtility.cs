namespace NorneFen
{
	public static class TextUtility
	{
		/// <summary>
		/// The line break of texts shown in the UI.
		/// </summary>
		public const string kNewLine = "\n";
	}
}
