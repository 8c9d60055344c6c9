using UnityEngine;

namespace NorneFen.Nodes
{
	/// <summary>
	/// A component that stands as a connection of a graph, drawn from the right side of its start
	/// node to the left side of its end node unless the subclass says otherwise.
	/// </summary>
	public abstract class ConnectionContainer : MonoBehaviour, IConnectionContainer
	{
		[SerializeField]
		Connection _connection = new Connection();

		public Connection connection
		{
			get { return _connection; }
		}

		public virtual NodeSide connectionStartSide
		{
			get { return NodeSide.Right; }
		}

		public virtual NodeSide connectionEndSide
		{
			get { return NodeSide.Left; }
		}

		/// <summary>
		/// Called after the nodes of the connection changed.
		/// </summary>
		public virtual void OnChangeConnection()
		{
		}
	}
}
