/*
 * Wraps a Node, approves the start and end of connections by Type, and has GUI hooks.
 */
using System;

namespace NorneFen.Nodes
{
	public interface INodeContainer
	{
		Node node { get; }
		
		bool CanBeStarted(Type connectionType);
		bool CanBeEnded(Type connectionType);
		
		void OnChangeConnection();
		
		void OnPreNodeGUI();
		void OnPostNodeGUI();
	}
}
