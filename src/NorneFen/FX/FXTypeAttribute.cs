namespace NorneFen.FX
{
	/// <summary>
	/// Offers the FX types from FXManager.GetFXTypeList.
	/// </summary>
	public class FXTypeAttribute : KeySelectionAttribute
	{
		public FXTypeAttribute() : base(typeof(FXManager), "GetFXTypeList", false, true)
		{
		}
	}
}
