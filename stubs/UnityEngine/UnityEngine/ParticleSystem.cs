// Stand-in for Unity's UnityEngine.ParticleSystem: no particle is simulated or drawn, but the
// system keeps its module settings and its play state on the game clock. Play starts it (with
// its child systems), it emits for its duration (for ever when looping) until stopped, and
// particles stay alive for their lifetime after the last emission; Clear removes them. A
// system on an inactive game object does not play. The modules are views of the system's
// settings, as in Unity: a copy of one changes the system.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		#region Modules
		public struct MainModule
		{
			readonly ParticleSystem mSystem;

			internal MainModule(ParticleSystem system)
			{
				mSystem = system;
			}

			/// <summary>Seconds of one emission cycle.</summary>
			public float duration
			{
				get { return mSystem.mDuration; }
				set { mSystem.mDuration = Mathf.Max(0.05f, value); }
			}

			public bool loop
			{
				get { return mSystem.mLoop; }
				set { mSystem.mLoop = value; }
			}

			/// <summary>Seconds that a particle lives.</summary>
			public float startLifetimeMultiplier
			{
				get { return mSystem.mStartLifetime; }
				set { mSystem.mStartLifetime = value; }
			}

			public float startSizeMultiplier
			{
				get { return mSystem.mStartSize; }
				set { mSystem.mStartSize = value; }
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem mSystem;

			internal ShapeModule(ParticleSystem system)
			{
				mSystem = system;
			}

			public ParticleSystemShapeType shapeType
			{
				get { return mSystem.mShapeType; }
				set { mSystem.mShapeType = value; }
			}

			public float radius
			{
				get { return mSystem.mShapeRadius; }
				set { mSystem.mShapeRadius = value; }
			}

			public SkinnedMeshRenderer skinnedMeshRenderer
			{
				get { return mSystem.mShapeSkinnedMeshRenderer; }
				set { mSystem.mShapeSkinnedMeshRenderer = value; }
			}
		}
		#endregion

		float mDuration = 5f;
		bool mLoop = true;
		float mStartLifetime = 5f;
		float mStartSize = 1f;
		ParticleSystemShapeType mShapeType = ParticleSystemShapeType.Cone;
		float mShapeRadius = 1f;
		SkinnedMeshRenderer mShapeSkinnedMeshRenderer;

		bool mPlaying;
		float mPlayStart;
		float mAliveUntil;

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public ShapeModule shape
		{
			get { return new ShapeModule(this); }
		}

		#region Play state
		bool canPlay
		{
			get { return gameObject.activeInHierarchy; }
		}

		/// <summary>Ends a finished cycle of a system that does not loop.</summary>
		void UpdateState()
		{
			if (mPlaying && !mLoop && Time.time - mPlayStart >= mDuration)
			{
				mPlaying = false;
				mAliveUntil = Mathf.Max(mAliveUntil, mPlayStart + mDuration + mStartLifetime);
			}
		}

		public bool isPlaying
		{
			get
			{
				UpdateState();
				return mPlaying && canPlay;
			}
		}

		/// <summary>Seconds into the current cycle.</summary>
		public float time
		{
			get
			{
				if (!isPlaying)
					return 0f;
				float elapsed = Time.time - mPlayStart;
				return mLoop ? elapsed % mDuration : elapsed;
			}
		}

		List<ParticleSystem> Systems(bool withChildren)
		{
			List<ParticleSystem> systems = new List<ParticleSystem>();
			if (withChildren)
				GetComponentsInChildren(true, systems);
			else
				systems.Add(this);
			return systems;
		}

		public void Play()
		{
			Play(true);
		}

		/// <summary>Starts a new cycle unless the system is playing already.</summary>
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				if (!system.canPlay || system.isPlaying)
					continue;
				system.mPlaying = true;
				system.mPlayStart = Time.time;
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		/// <summary>Stops emitting; the particles already out live on.</summary>
		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				if (!system.isPlaying)
					continue;
				system.mPlaying = false;
				system.mAliveUntil = Mathf.Max(system.mAliveUntil, Time.time + system.mStartLifetime);
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem system in Systems(withChildren))
				system.mAliveUntil = 0f;
		}

		/// <summary>Emits the particles at once, whether or not the system is playing.</summary>
		public void Emit(int count)
		{
			if (count > 0 && canPlay)
				mAliveUntil = Mathf.Max(mAliveUntil, Time.time + mStartLifetime);
		}

		public bool IsAlive()
		{
			return IsAlive(true);
		}

		/// <summary>Whether the system is emitting or has particles alive.</summary>
		public bool IsAlive(bool withChildren)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				if (system.isPlaying || (system.canPlay && Time.time < system.mAliveUntil))
					return true;
			}
			return false;
		}
		#endregion
	}
}
