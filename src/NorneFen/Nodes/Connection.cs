using System;

namespace NorneFen.Nodes
{
	/// <summary>
	/// The graph side of a connection container: the node container it leads to.
	/// </summary>
	[Serializable]
	public class Connection
	{
		public NodeContainer endContainer;
	}
}
