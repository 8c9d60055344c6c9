// Stand-in for Unity's UnityEngine.AI.NavMeshAgent: moves its game object over the navigation
// mesh (the stand-in's walkable ground, see NavMesh). A destination is taken to the nearest point
// of the ground and reached in a straight line at the agent's speed, a step each frame of the
// game clock, turning the object to face its way unless updateRotation is off; the agent stops
// at its stopping distance from the destination, and where a step would leave the ground.
// Without a path, a velocity that is set moves the agent and slows down at the agent's
// acceleration. An agent that is not on the ground, disabled or on an inactive game object does
// not move, and calls that would move it do nothing.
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

		/// <summary>How far from the destination the agent stops.</summary>
		public float stoppingDistance { get; set; }

		/// <summary>While stopped, the agent keeps its path but does not move along it.</summary>
		public bool isStopped { get; set; }

		/// <summary>Whether the agent is active and on the ground.</summary>
		public bool isOnNavMesh
		{
			get
			{
				Vector3 ground;
				return isActiveAndEnabled && NavMesh.OnGround(transform.position, out ground);
			}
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

		/// <summary>Goes to the point of the ground nearest the target; false off the ground.</summary>
		public bool SetDestination(Vector3 target)
		{
			if (!isOnNavMesh || !NavMesh.Nearest(target, out target))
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

		/// <summary>Puts the agent at once on the ground at the point, with no path; false where there is no ground.</summary>
		public bool Warp(Vector3 newPosition)
		{
			if (!isActiveAndEnabled || !NavMesh.OnGround(newPosition, out newPosition))
				return false;

			transform.position = newPosition;
			mHasPath = false;
			mVelocity = Vector3.zero;
			return true;
		}

		/// <summary>True when the straight line to the target leaves the ground: the hit is where it leaves.</summary>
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
			if (!isOnNavMesh)
			{
				mVelocity = Vector3.zero;
				return;
			}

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
			float left = toGo.magnitude - stoppingDistance;
			if (left <= speed * deltaTime)
			{
				Move(t, toGo.normalized * Mathf.Max(0f, left));
				mHasPath = false;
				mVelocity = Vector3.zero;
				return;
			}

			mVelocity = toGo.normalized * speed;
			Move(t, mVelocity * deltaTime);
		}

		/// <summary>Steps, up to where the step would leave the ground.</summary>
		void Move(Transform t, Vector3 step)
		{
			NavMeshHit hit;
			NavMesh.Raycast(t.position, t.position + step, out hit, NavMesh.AllAreas);
			t.position = hit.position;
			Vector3 facing = new Vector3(step.x, 0f, step.z);
			if (updateRotation && facing.sqrMagnitude > 0f)
				t.rotation = Quaternion.LookRotation(facing);
		}
	}
}
