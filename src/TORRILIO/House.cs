using System;

namespace TORRILIO
{
	/// <summary>
	/// A player's house in the village, loaded from the network by its id pair; player is the
	/// owner it was loaded for.
	/// </summary>
	public class House : Structure
	{
		[NonSerialized]
		public Player player;
	}
}
