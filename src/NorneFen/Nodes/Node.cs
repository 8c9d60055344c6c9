using System;
using System.Collections.Generic;

namespace NorneFen.Nodes
{
	/// <summary>
	/// The graph side of a node container: the connections that start from it, in the order in
	/// which they were made.
	/// </summary>
	[Serializable]
	public class Node
	{
		public List<ConnectionContainer> startConnections = new List<ConnectionContainer>();
	}
}
