// Part of the Unity stand-in (no Unity type): the player, which Unity runs for the scripts. It
// keeps the objects, sends the scripts' messages, runs their coroutines and invoked methods,
// and drives the frame loop: Run(frames) plays frames until Application.Quit or the count,
// reading the player's input lines (input) between them. The start and the tests use its
// settings (version, paths, platform), input, and NewPrefab, AddResource, Pause, Focus and
// Reset, which Unity's own player does through its build, editor and devices.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class UnityPlayer
	{
		#region Settings
		/// <summary>Seconds of unscaled time that one frame lasts.</summary>
		public static float frameDuration = 1f / 60f;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static string version = "1.0";
		public static string productName = "Game";
		public static string companyName = "NorneFen";
		/// <summary>Where Application.persistentDataPath points; empty for the user's config folder.</summary>
		public static string persistentDataPath;
		/// <summary>The name of the scene the player starts in.</summary>
		public static string firstSceneName = "Main";
		/// <summary>
		/// The player's input device: lines of text, one read between frames (see InputDevice);
		/// none after its end. Reset clears it.
		/// </summary>
		public static TextReader input;
		#endregion

		static readonly List<GameObject> sGameObjects = new List<GameObject>();
		static readonly List<Object> sOtherObjects = new List<Object>();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static readonly List<Behaviour> sEngineBehaviours = new List<Behaviour>();
		static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> sInvokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> sDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<Action> sFrameEndActions = new List<Action>();
		static readonly Dictionary<string, Object> sResources = new Dictionary<string, Object>();
		static readonly Dictionary<string, Action> sSceneBuilders = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> sMessages = new Dictionary<(Type, string, bool), MethodInfo>();
		static bool sQuitRequested;
		static bool sClosed;

		internal static bool creatingAsset;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string methodName;
			public float time;
			public float repeatRate;
		}

		#region Frame loop
		public static bool quitRequested { get { return sQuitRequested; } }

		internal static void RequestQuit()
		{
			sQuitRequested = true;
		}

		/// <summary>
		/// Plays frames until Application.Quit is called or maxFrames have run (no limit when
		/// negative), carrying out the input's lines between them; a quit closes the player.
		/// Returns the number of frames played.
		/// </summary>
		public static int Run(int maxFrames)
		{
			int frames = 0;
			while (!sQuitRequested && (maxFrames < 0 || frames < maxFrames))
			{
				InputDevice.BeforeFrame();
				RunFrame();
				frames++;
			}

			if (sQuitRequested)
				Close();
			return frames;
		}

		/// <summary>
		/// Closes the player, as when the application quits or its window is closed: the scripts
		/// get OnApplicationQuit once and the player prefs are written.
		/// </summary>
		public static void Close()
		{
			if (sClosed)
				return;

			sClosed = true;
			SendToAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		/// <summary>Plays one frame: Start, Update, coroutines, invokes, LateUpdate, OnGUI, end of frame.</summary>
		public static void RunFrame()
		{
			Time.sFrameCount++;
			Time.sUnscaledDeltaTime = frameDuration;
			Time.sUnscaledTime += frameDuration;
			Time.sRealtime += frameDuration;
			Time.sDeltaTime = frameDuration * Time.timeScale;
			Time.sTime += Time.sDeltaTime;

			RunStarts();
			ForEachBehaviour("Update");
			RunEngineUpdates();
			RunInvokes();
			RunCoroutines(false);
			RunStarts();
			ForEachBehaviour("LateUpdate");
			RunGUI();
			RunCoroutines(true);
			RunFrameEnd();
		}

		/// <summary>The immediate-mode GUI's pass: OnGUI on each script, once a frame.</summary>
		static void RunGUI()
		{
			ImmediateGUI.BeginPass();
			foreach (MonoBehaviour b in sBehaviours.ToArray())
			{
				if (b.mStarted && b.mEnableSent && !b.mDestroyed)
				{
					ImmediateGUI.BeginScript(b);
					SendMessageTo(b, "OnGUI", null);
				}
			}
			ImmediateGUI.EndPass();
		}

		static void RunStarts()
		{
			for (int i = 0; i < sBehaviours.Count; i++)
			{
				MonoBehaviour b = sBehaviours[i];
				if (!b.mStarted && b.mEnableSent && !b.mDestroyed)
				{
					b.mStarted = true;
					SendMessageTo(b, "Start", null);
				}
			}
		}

		static void ForEachBehaviour(string message)
		{
			MonoBehaviour[] behaviours = sBehaviours.ToArray();
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.mStarted && b.mEnableSent && !b.mDestroyed)
					SendMessageTo(b, message, null);
			}
		}

		/// <summary>Asks for the component's EngineUpdate each frame, until it is destroyed.</summary>
		internal static void AddEngineUpdate(Behaviour behaviour)
		{
			if (!sEngineBehaviours.Contains(behaviour))
				sEngineBehaviours.Add(behaviour);
		}

		static void RunEngineUpdates()
		{
			sEngineBehaviours.RemoveAll(b => b.mDestroyed);
			foreach (Behaviour b in sEngineBehaviours.ToArray())
			{
				if (b.isActiveAndEnabled && b.gameObject.isLive)
				{
					try
					{
						b.EngineUpdate();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		static void RunFrameEnd()
		{
			while (sFrameEndActions.Count > 0)
			{
				Action[] actions = sFrameEndActions.ToArray();
				sFrameEndActions.Clear();
				foreach (Action action in actions)
				{
					try
					{
						action();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}

			for (int i = 0; i < sDestroys.Count; i++)
			{
				if (sDestroys[i].Value > Time.time)
					continue;

				Object obj = sDestroys[i].Key;
				sDestroys.RemoveAt(i--);
				if (obj)
					obj.DestroyNow();
			}

			sBehaviours.RemoveAll(b => b.mDestroyed);
		}

		/// <summary>Runs the action at the end of this frame, before objects are destroyed.</summary>
		internal static void AtFrameEnd(Action action)
		{
			sFrameEndActions.Add(action);
		}

		internal static void CompleteNextFrame(AsyncOperation op)
		{
			AtFrameEnd(op.Complete);
		}

		/// <summary>Sends OnApplicationPause to the scripts, as a device does when the app goes to the background and back.</summary>
		public static void Pause(bool paused)
		{
			SendToAll("OnApplicationPause", paused);
		}

		/// <summary>Sends OnApplicationFocus to the scripts.</summary>
		public static void Focus(bool focused)
		{
			SendToAll("OnApplicationFocus", focused);
		}

		static void SendToAll(string message, object value)
		{
			foreach (MonoBehaviour b in sBehaviours.ToArray())
			{
				if (!b.mDestroyed)
					SendMessageTo(b, message, value);
			}
		}

		/// <summary>
		/// Ends every object, coroutine and scene, as unloading all scenes does (the scripts get
		/// OnDisable and OnDestroy, prefabs end without messages), and starts the clock, the
		/// input device and the first scene again, so that each test begins in a new player.
		/// Settings and the real time since start-up stay; the input is cleared.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject root in EnumerateRoots().ToArray())
			{
				try
				{
					DestroyGameObject(root);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			foreach (GameObject go in sGameObjects.ToArray())
			{
				foreach (Component c in go.mComponents)
					c.mDestroyed = true;
				go.mDestroyed = true;
			}
			foreach (Object o in sOtherObjects)
				o.mDestroyed = true;

			sGameObjects.Clear();
			sOtherObjects.Clear();
			sBehaviours.Clear();
			sEngineBehaviours.Clear();
			sCoroutines.Clear();
			sInvokes.Clear();
			sDestroys.Clear();
			sFrameEndActions.Clear();
			sResources.Clear();
			sQuitRequested = false;
			sClosed = false;
			Time.sTime = Time.sDeltaTime = Time.sUnscaledTime = Time.sUnscaledDeltaTime = Time.sLevelLoadTime = 0f;
			Time.sFrameCount = 0;
			Time.timeScale = 1f;
			SceneManager.Reset();
			InputDevice.Reset();
			ImmediateGUI.Reset();
			PlayerPrefs.Unload();
		}
		#endregion

		#region Objects
		/// <summary>
		/// Makes a prefab: a game object that is an asset, outside every scene, whose scripts get
		/// no messages; Instantiate makes live copies of it.
		/// </summary>
		public static GameObject NewPrefab(string name, Transform parent = null)
		{
			creatingAsset = true;
			try
			{
				GameObject go = new GameObject(name);
				if (parent != null)
					go.transform.SetParent(parent, false);
				return go;
			}
			finally
			{
				creatingAsset = false;
			}
		}

		/// <summary>Adds an asset that Resources.Load finds by its path.</summary>
		public static void AddResource(string path, Object asset)
		{
			sResources[path] = asset;
		}

		/// <summary>
		/// Registers the builder of a scene of the build: loading the scene by name runs it, as
		/// Unity's player loads the scene's file; its new objects go into that scene.
		/// </summary>
		public static void AddScene(string name, Action build)
		{
			sSceneBuilders[name] = build;
		}

		internal static void BuildScene(string name)
		{
			Action build;
			if (sSceneBuilders.TryGetValue(name, out build))
				build();
		}

		internal static Object GetResource(string path)
		{
			Object asset;
			return sResources.TryGetValue(path, out asset) ? asset : null;
		}

		internal static void Register(Object obj)
		{
			if (obj is GameObject)
				sGameObjects.Add((GameObject)obj);
			else
				sOtherObjects.Add(obj);
		}

		internal static void Unregister(Object obj)
		{
			if (obj is GameObject)
				sGameObjects.Remove((GameObject)obj);
			else
				sOtherObjects.Remove(obj);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			obj.mDestroyPending = true;
			sDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
		}

		internal static IEnumerable<GameObject> EnumerateRoots()
		{
			foreach (SceneData scene in SceneManager.allScenes)
			{
				if (!scene.isLoaded)
					continue;

				foreach (GameObject root in scene.roots.ToArray())
					yield return root;
			}
		}

		/// <summary>The live game objects, depth first from the scene roots.</summary>
		internal static IEnumerable<GameObject> EnumerateGameObjects(bool includeInactive)
		{
			foreach (GameObject root in EnumerateRoots())
			{
				foreach (GameObject go in EnumerateHierarchy(root, includeInactive))
					yield return go;
			}
		}

		static IEnumerable<GameObject> EnumerateHierarchy(GameObject go, bool includeInactive)
		{
			if (go.mDestroyed || (!includeInactive && !go.activeInHierarchy))
				yield break;

			yield return go;
			foreach (Transform child in go.transform.mChildren.ToArray())
			{
				foreach (GameObject descendant in EnumerateHierarchy(child.gameObject, includeInactive))
					yield return descendant;
			}
		}

		/// <summary>
		/// The objects of a type: those of active game objects in the scenes, or with all, those
		/// of inactive ones and of prefabs too.
		/// </summary>
		internal static IEnumerable<Object> EnumerateObjects(Type type, bool all)
		{
			IEnumerable<GameObject> gameObjects = all ? sGameObjects.Where(go => !go.mDestroyed).ToArray() : EnumerateGameObjects(false);
			foreach (GameObject go in gameObjects)
			{
				if (type.IsInstanceOfType(go))
					yield return go;

				foreach (Component c in go.mComponents.ToArray())
				{
					if (!c.mDestroyed && type.IsInstanceOfType(c))
						yield return c;
				}
			}

			foreach (Object o in sOtherObjects.ToArray())
			{
				if (!o.mDestroyed && type.IsInstanceOfType(o))
					yield return o;
			}
		}

		/// <summary>An array of the element type asked for, as Unity returns them.</summary>
		internal static Object[] ToTypedArray(IEnumerable<Object> items, Type type)
		{
			List<Object> list = items.ToList();
			if (!typeof(Object).IsAssignableFrom(type))
				return list.ToArray();

			Array array = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++)
				array.SetValue(list[i], i);
			return (Object[])array;
		}

		internal static Array ToTypedArray(List<Component> items, Type type)
		{
			Array array = Array.CreateInstance(type, items.Count);
			for (int i = 0; i < items.Count; i++)
				array.SetValue(items[i], i);
			return array;
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go.mDestroyed)
				return;

			List<GameObject> hierarchy = EnumerateHierarchy(go, true).ToList();
			foreach (GameObject g in hierarchy)
			{
				foreach (Component c in g.mComponents.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.mEnableSent)
					{
						b.mEnableSent = false;
						SendMessageTo(b, "OnDisable", null);
					}
				}
			}

			// Every script gets OnDestroy while the hierarchy's components still live, as in
			// Unity, where they end together after the messages.
			foreach (GameObject g in hierarchy)
			{
				foreach (Component c in g.mComponents.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.mAwoken && !b.mDestroyed)
						SendMessageTo(b, "OnDestroy", null);
				}
			}

			foreach (GameObject g in hierarchy)
			{
				foreach (Component c in g.mComponents.ToArray())
					EndComponent(c);
				g.mDestroyed = true;
				sGameObjects.Remove(g);
			}

			Transform t = go.transform;
			if (t.mParent != null)
				t.mParent.mChildren.Remove(t);
			else
				go.MoveToScene(null);
		}

		internal static void DestroyComponent(Component c)
		{
			if (c.mDestroyed)
				return;

			if (c is Transform)
			{
				DestroyGameObject(c.gameObject);
				return;
			}

			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				if (b.mEnableSent)
				{
					b.mEnableSent = false;
					SendMessageTo(b, "OnDisable", null);
				}
				if (b.mAwoken)
					SendMessageTo(b, "OnDestroy", null);
			}

			EndComponent(c);
			c.gameObject.RemoveComponent(c);
		}

		static void EndComponent(Component c)
		{
			c.mDestroyed = true;
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				StopCoroutines(b, co => true);
				CancelInvoke(b, null);
			}
		}
		#endregion

		#region Messages
		/// <summary>Awake and OnEnable for a script added to an active game object in a scene.</summary>
		internal static void OnComponentAdded(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
				Sync(b);
		}

		/// <summary>
		/// Brings the scripts of a hierarchy in line with its active state: Awake the first time
		/// an object is active, then OnEnable, or OnDisable when it stops being active.
		/// </summary>
		internal static void UpdateActivation(GameObject go)
		{
			if (go.mDestroyed)
				return;

			foreach (Component c in go.mComponents.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null)
					Sync(b);
			}

			foreach (Transform child in go.transform.mChildren.ToArray())
				UpdateActivation(child.gameObject);
		}

		internal static void UpdateEnabled(Behaviour behaviour)
		{
			MonoBehaviour b = behaviour as MonoBehaviour;
			if (b != null && b.gameObject != null)
				Sync(b);
		}

		static void Sync(MonoBehaviour b)
		{
			if (b.mDestroyed)
				return;

			GameObject go = b.gameObject;
			bool active = go.isLive && go.activeInHierarchy;
			if (active && !b.mAwoken)
			{
				b.mAwoken = true;
				sBehaviours.Add(b);
				SendMessageTo(b, "Awake", null);
				if (b.mDestroyed)
					return;
				active = go.isLive && go.activeInHierarchy;
			}

			if (active && b.enabled && !b.mEnableSent)
			{
				b.mEnableSent = true;
				SendMessageTo(b, "OnEnable", null);
			}
			else if ((!active || !b.enabled) && b.mEnableSent)
			{
				b.mEnableSent = false;
				SendMessageTo(b, "OnDisable", null);
			}

			if (!active && b.mAwoken)
				StopCoroutines(b, c => true);
		}

		static MethodInfo FindMessage(Type type, string name, bool withValue)
		{
			var key = (type, name, withValue);
			MethodInfo method;
			lock (sMessages)
			{
				if (sMessages.TryGetValue(key, out method))
					return method;
			}

			for (Type t = type; method == null && t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;

					int count = m.GetParameters().Length;
					if (count == 0 || (withValue && count == 1))
					{
						if (method == null || count == 1)
							method = m;
					}
				}
			}

			lock (sMessages)
				sMessages[key] = method;
			return method;
		}

		/// <summary>
		/// Calls the target's method of that name, private ones too, with the value where it takes
		/// one; a method that returns an IEnumerator runs as a coroutine. An exception is logged,
		/// as Unity does, and the player goes on. Returns whether the target has the method.
		/// </summary>
		internal static bool SendMessageTo(object target, string name, object value)
		{
			MethodInfo method = FindMessage(target.GetType(), name, value != null);
			if (method == null)
				return false;

			object result = Call(target, method, value);
			IEnumerator routine = result as IEnumerator;
			if (routine != null && target is MonoBehaviour)
				StartCoroutine((MonoBehaviour)target, routine, null);
			return true;
		}

		static object Call(object target, MethodInfo method, object value)
		{
			try
			{
				return method.Invoke(target, method.GetParameters().Length == 1 ? new[] { value } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}
		#endregion

		#region Coroutines
		internal static IEnumerator CallForRoutine(MonoBehaviour owner, string methodName, object value)
		{
			MethodInfo method = FindMessage(owner.GetType(), methodName, value != null);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Call(owner, method, value) as IEnumerator;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");

			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}

			Coroutine c = new Coroutine { owner = owner, root = routine, methodName = methodName };
			sCoroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			c.stepFrame = Time.frameCount;
			object current;
			try
			{
				if (!c.root.MoveNext())
				{
					Finish(c);
					return;
				}
				current = c.root.Current;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Finish(c);
				return;
			}

			c.waitingOn = current;
			if (current is WaitForSeconds)
			{
				c.resumeTime = Time.time + ((WaitForSeconds)current).seconds;
			}
			else if (current is IEnumerator)
			{
				Coroutine child = new Coroutine { owner = c.owner, root = (IEnumerator)current, parent = c };
				c.waitingOn = child;
				sCoroutines.Add(child);
				Step(child);
			}
		}

		static void Finish(Coroutine c)
		{
			c.finished = true;
			sCoroutines.Remove(c);
		}

		static bool IsReady(Coroutine c, bool endOfFrame)
		{
			object wait = c.waitingOn;
			if (endOfFrame)
				return wait is WaitForEndOfFrame;

			if (wait is WaitForEndOfFrame || c.stepFrame >= Time.frameCount)
				return false;

			if (wait is WaitForSeconds)
				return Time.time >= c.resumeTime;

			if (wait is Coroutine)
				return ((Coroutine)wait).finished;

			if (wait is AsyncOperation)
				return ((AsyncOperation)wait).isDone;

			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in sCoroutines.ToArray())
			{
				if (c.finished || c.owner.mDestroyed)
				{
					Finish(c);
					continue;
				}

				if (IsReady(c, endOfFrame))
					Step(c);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine c in sCoroutines.ToArray())
			{
				if (c.owner == owner && !c.finished && match(c))
					Stop(c);
			}
		}

		static void Stop(Coroutine c)
		{
			Finish(c);
			Coroutine child = c.waitingOn as Coroutine;
			if (child != null && child.parent == c && !child.finished)
				Stop(child);
		}
		#endregion

		#region Invoke
		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
		{
			sInvokes.Add(new InvokeEntry { owner = owner, methodName = methodName, time = Time.time + time, repeatRate = repeatRate });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string methodName)
		{
			sInvokes.RemoveAll(e => e.owner == owner && (methodName == null || e.methodName == methodName));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string methodName)
		{
			return sInvokes.Any(e => e.owner == owner && (methodName == null || e.methodName == methodName));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry entry in sInvokes.ToArray())
			{
				if (entry.owner.mDestroyed)
				{
					sInvokes.Remove(entry);
					continue;
				}

				if (entry.time > Time.time || !sInvokes.Contains(entry))
					continue;

				if (entry.repeatRate > 0f)
					entry.time += entry.repeatRate;
				else
					sInvokes.Remove(entry);

				if (!SendMessageTo(entry.owner, entry.methodName, null))
					Debug.LogError("Trying to Invoke method: " + entry.owner.GetType().Name + "." + entry.methodName + " couldn't be called.");
			}
		}
		#endregion
	}
}
