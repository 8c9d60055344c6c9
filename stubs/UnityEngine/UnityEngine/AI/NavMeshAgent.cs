// Stand-in for Unity's UnityEngine.AI.NavMeshAgent: moves its game object over the navigation
// mesh. With the stand-in's mesh walkable everywhere, a destination is reached in a straight line
// at the agent's speed, a step each frame of the game clock, turning the object to face its way
// unless updateRotation is off; it stops at the destination. Without a path, a velocity that is
// set moves the agent and slows down at the agent's acceleration. An agent that is disabled or
// on an inactive game object does not move, and calls that would move it do nothing.
namespace UnityEngine.AI
{
	public sealed class NavMeshAgent : Behaviour
	{
		/// <summary>Units per second squared at which a set velocity dies out without a path.</summary>
		const float kAcceleration = 8f;

		bool mHasPath;
		Vector3 mDestination;
		Vector3 mVelocity;

		public float speed { get; set; } = 3.5f;

		public bool autoBraking { get; set; } = true;

		public bool updateRotation { get; set; } = true;

		public float height { get; set; } = 2f;

		public float radius { get; set; } = 0.5f;

		/// <summary>While stopped, the agent keeps its path but does not move along it.</summary>
		public bool isStopped { get; set; }

		/// <summary>Whether the agent stands on the mesh: an active one always does, as the mesh is everywhere.</summary>
		public bool isOnNavMesh
		{
			get { return isActiveAndEnabled; }
		}

		public bool hasPath
		{
			get { return mHasPath; }
		}

		/// <summary>Paths are found at once.</summary>
		public bool pathPending
		{
			get { return false; }
		}

		/// <summary>The distance left along the path; 0 without one.</summary>
		public float remainingDistance
		{
			get { return mHasPath ? Vector3.Distance(transform.position, mDestination) : 0f; }
		}

		/// <summary>The point the agent goes to; its own position while it has no path.</summary>
		public Vector3 destination
		{
			get { return mHasPath ? mDestination : transform.position; }
			set { SetDestination(value); }
		}

		public Vector3 velocity
		{
			get { return mVelocity; }
			set
			{
				if (isActiveAndEnabled)
				{
					mVelocity = value;
					UnityPlayer.AddEngineUpdate(this);
				}
			}
		}

		public bool SetDestination(Vector3 target)
		{
			if (!isActiveAndEnabled)
				return false;

			mDestination = target;
			mHasPath = true;
			UnityPlayer.AddEngineUpdate(this);
			return true;
		}

		public void ResetPath()
		{
			mHasPath = false;
		}

		/// <summary>Stops moving along the path, as isStopped = true.</summary>
		public void Stop()
		{
			isStopped = true;
		}

		/// <summary>Moves along the path again, as isStopped = false.</summary>
		public void Resume()
		{
			isStopped = false;
		}

		/// <summary>Puts the agent at the point at once, with no path.</summary>
		public bool Warp(Vector3 newPosition)
		{
			if (!isActiveAndEnabled)
				return false;

			transform.position = newPosition;
			mHasPath = false;
			mVelocity = Vector3.zero;
			return true;
		}

		/// <summary>True when the straight line to the target leaves the mesh, which it never does: the hit is the target.</summary>
		public bool Raycast(Vector3 targetPosition, out NavMeshHit hit)
		{
			Vector3 position = transform.position;
			return NavMesh.Raycast(position, targetPosition, out hit, NavMesh.AllAreas);
		}

		internal override void EngineUpdate()
		{
			float deltaTime = Time.deltaTime;
			if (deltaTime <= 0f)
				return;

			Transform t = transform;
			if (!mHasPath)
			{
				// A set velocity moves the agent for this frame, then dies out.
				if (mVelocity == Vector3.zero)
					return;
				Move(t, mVelocity * deltaTime);
				mVelocity = Vector3.MoveTowards(mVelocity, Vector3.zero, kAcceleration * deltaTime);
				return;
			}

			if (isStopped)
			{
				mVelocity = Vector3.zero;
				return;
			}

			Vector3 toGo = mDestination - t.position;
			if (toGo.magnitude <= speed * deltaTime)
			{
				t.position = mDestination;
				mHasPath = false;
				mVelocity = Vector3.zero;
				return;
			}

			mVelocity = toGo.normalized * speed;
			Move(t, mVelocity * deltaTime);
		}

		void Move(Transform t, Vector3 step)
		{
			t.position += step;
			Vector3 facing = new Vector3(step.x, 0f, step.z);
			if (updateRotation && facing.sqrMagnitude > 0f)
				t.rotation = Quaternion.LookRotation(facing);
		}
	}
}
