namespace NorneFen.GDK
{
	/// <summary>
	/// As indices, Damage is 0 and Defense is 1.
	/// </summary>
	public enum TestOption
	{
		Damage,
		Defense,
	}
}
