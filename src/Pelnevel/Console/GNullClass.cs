namespace Pelnevel.Console
{
	/// <summary>
	/// The key of a console group that stands for no sender, where a null key cannot be used.
	/// </summary>
	public sealed class GNullClass
	{
		public override string ToString()
		{
			return "None";
		}
	}
}
