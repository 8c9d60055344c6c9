namespace NorneFen.FX
{
	/// <summary>
	/// Offers the FX set type names from FXManager.GetFXSetTypeList. Not FXManager.FXSetType,
	/// which is the set type's data.
	/// </summary>
	public class FXSetTypeAttribute : KeySelectionAttribute
	{
		public FXSetTypeAttribute() : base(typeof(FXManager), "GetFXSetTypeList", false, true)
		{
		}
	}
}
