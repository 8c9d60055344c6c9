using System;
using UnityEngine;

namespace NorneFen.Nodes
{
	/// <summary>
	/// A component that stands as a node of a graph. Which connection types may start or end at it
	/// is up to the subclass; by default none.
	/// </summary>
	public abstract class NodeContainer : MonoBehaviour, INodeContainer
	{
		[SerializeField]
		Node _node = new Node();

		public Node node
		{
			get { return _node; }
		}

		public virtual bool CanBeStarted(Type connectionType)
		{
			return false;
		}

		public virtual bool CanBeEnded(Type connectionType)
		{
			return false;
		}

		/// <summary>
		/// Called after the connections of the node changed.
		/// </summary>
		public virtual void OnChangeConnection()
		{
		}

		public virtual void OnPreNodeGUI()
		{
		}

		public virtual void OnPostNodeGUI()
		{
		}
	}
}
