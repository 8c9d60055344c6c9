/*
 * Node editor contract covering node creation and removal and a selected node and connection set.
 * A connection is built by MakeConnection from a node and a type, then CommitConnection at an end
 * node.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.Nodes
{
	public interface INodeEditor
	{
		bool isConnecting { get; }
		
		Node selectedNode { get; set; }
		HashSet<Connection> selectedConnections { get; }
		
		/// <summary>
		/// This property has a setter only, with no getter.
		/// </summary>
		Connection selectedConnection { set; }
		
		void Repaint ();
		
		void MakeNode (Type nodeType);
		void RemoveNode (Node node);
		
		void MakeConnection (Node node, Type connectionType);
		void CommitConnection (Node endNode);
		void RemoveConnection (Connection connection);
	}
}
