/*
 * Base for a tree of simulation nodes that share run-wide state through the root node. The scene,
 * the simulateTimeOnly flag, the debug flag, the log list and the elapsed time are all read from
 * and written to the root. Setting parentNode keeps each parent's child list in sync. Commit,
 * Rollback and Complete call the node's own hook and then recurse into its children. Clear does
 * the reverse, clearing children first and then the node's own state. Simulate does not recurse:
 * each subclass decides which children to step and in what order.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

namespace TORRILIO
{
	[System.Serializable]
	public abstract class SimNode
	{
		[System.NonSerialized]
		private SimNode _parentNode;
		[System.NonSerialized]
		private Scene _scene;
		[System.NonSerialized]
		private bool _simulateTimeOnly;
		[System.NonSerialized]
		private bool _debug;
		[SerializeField]
		private float _elapsedTime;
		private List<SimNode> _childNodes = new List<SimNode>();
		[System.NonSerialized]
		private List<string> mLogList = new List<string>();

		public SimNode(SimNode parentNode)
		{
			this.parentNode = parentNode;
		}

		public SimNode parentNode
		{
			get
			{
				return this._parentNode;
            }
			set
			{
				// Reassigning the same parent returns early, so a node is never added twice to one
				// child list.
				if (this._parentNode == value)
					return;

				if (this._parentNode != null)
				{
					this._parentNode._childNodes.Remove(this);
				}

				this._parentNode = value;

				if (this._parentNode != null)
				{
					this._parentNode._childNodes.Add(this);
				}
			}
		}

		public Scene scene
		{
			get
			{
                return this.rootNode._scene;
			}
			set
			{
				this.rootNode._scene = value;
			}
		}

		public bool simulateTimeOnly
		{
			get
			{
				return this.rootNode._simulateTimeOnly;
			}
			set
			{
				this.rootNode._simulateTimeOnly = value;
			}
		}

		public SimNode rootNode
		{
			get
			{
				// Walks up the parent chain on each access; a node with no parent is its own root.
				return (this.parentNode == null ? this : this.parentNode.rootNode);
			}
		}

		protected List<SimNode> childNodes
		{
			get
			{
				return this._childNodes;
			}
		}

		public bool debug
		{
			get
			{
				return rootNode._debug;
			}
			set
			{
				rootNode._debug = value;
			}
		}

		public List<string> logList
		{
			get
			{
				return rootNode.mLogList;
			}
        }

		public string logs
		{
			get
			{
				StringBuilder sb = new StringBuilder();

				for (int i = 0; i < this.logList.Count; ++i)
				{
					sb.Append(this.logList[i]).Append("\n");
				}

				return sb.ToString();
			}
		}

		public float elapsedTime
		{
			get
			{
				return rootNode._elapsedTime;
			}
            set
			{
				rootNode._elapsedTime = value;
            }
		}
		
        protected virtual bool _Simulate(float time)
		{
			return true;
		}

		protected virtual void _AddTime(float time)
		{

		}

		protected virtual void _Clear()
		{

		}

		protected virtual void _Commit()
		{

		}

		protected virtual void _Rollback()
		{

		}

		protected virtual void _Complete()
		{

		}

		public void AddTime(float time)
		{
			// Only the root advances the clock, so a call on any child leaves elapsed time
			// unchanged.
			if (this.rootNode == this)
			{
				this._elapsedTime += time;
			}

			_AddTime(time);
		}

		public bool Simulate(float time)
		{
			if (this.rootNode == this)
			{
				this._elapsedTime += time;
			}

			return _Simulate(time);
		}

		public void Clear()
		{
			this.mLogList.Clear();
			this._scene = null;
			this._elapsedTime = 0.0f;

			// Children reset before the node's own _Clear, so a subclass can still drop its
			// children list afterwards.
			for (int i = 0; i < this._childNodes.Count; ++i)
			{
				this._childNodes[i].Clear();
			}

			_Clear();
		}

		public void Commit()
		{
			// Pre-order: a parent commits before its children.
			_Commit();

			for (int i = 0; i < this._childNodes.Count; ++i)
			{
				this._childNodes[i].Commit();
			}
		}

		public void Rollback()
		{
			_Rollback();

			for (int i = 0; i < this._childNodes.Count; ++i)
			{
				this._childNodes[i].Rollback();
			}
		}

		public void Complete()
		{
			_Complete();

			for (int i = 0; i < this._childNodes.Count; ++i)
			{
				this._childNodes[i].Complete();
			}
		}

		public void AddLog(string log)
		{
			// Each entry is stamped with the root's elapsed time at the moment it is logged.
			this.logList.Add("Time (" + this.elapsedTime + ") : " + log);
		}

		public void ClearLogs()
		{
			this.logList.Clear();
		}
	}
}
