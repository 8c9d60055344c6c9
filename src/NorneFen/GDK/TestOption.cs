namespace NorneFen.GDK
{
	/// <summary>
	/// As indices, Damage is 0 and Defense is 1.
	/// Each option name must match a property on TestitemFactorContainer for lookup by enum.
	/// </summary>
	public enum TestOption
	{
		Damage, // float
		Defense, // float
	}
}
