// Stand-in for Unity's UnityEngine.EventSystems.ExecuteEvents: sends an event to the components
// of an object that implement its handler interface. Execute calls every enabled component of
// an active object that implements it; ExecuteHierarchy sends it to the first object, from the
// target up through its parents, that handles it.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		#region Event functions
		static readonly EventFunction<IPointerEnterHandler> sPointerEnterHandler = (handler, eventData) => handler.OnPointerEnter(ValidateEventData<PointerEventData>(eventData));
		static readonly EventFunction<IPointerExitHandler> sPointerExitHandler = (handler, eventData) => handler.OnPointerExit(ValidateEventData<PointerEventData>(eventData));
		static readonly EventFunction<IPointerDownHandler> sPointerDownHandler = (handler, eventData) => handler.OnPointerDown(ValidateEventData<PointerEventData>(eventData));
		static readonly EventFunction<IPointerUpHandler> sPointerUpHandler = (handler, eventData) => handler.OnPointerUp(ValidateEventData<PointerEventData>(eventData));
		static readonly EventFunction<IPointerClickHandler> sPointerClickHandler = (handler, eventData) => handler.OnPointerClick(ValidateEventData<PointerEventData>(eventData));
		static readonly EventFunction<ISelectHandler> sSelectHandler = (handler, eventData) => handler.OnSelect(eventData);
		static readonly EventFunction<IDeselectHandler> sDeselectHandler = (handler, eventData) => handler.OnDeselect(eventData);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return sPointerEnterHandler; } }
		public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return sPointerExitHandler; } }
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return sPointerDownHandler; } }
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return sPointerUpHandler; } }
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return sPointerClickHandler; } }
		public static EventFunction<ISelectHandler> selectHandler { get { return sSelectHandler; } }
		public static EventFunction<IDeselectHandler> deselectHandler { get { return sDeselectHandler; } }
		#endregion

		/// <summary>The event data as the type a handler takes; another type is an error.</summary>
		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			T typed = data as T;
			if (typed == null)
				throw new ArgumentException("The handler takes " + typeof(T) + ", the event carries " + (data != null ? data.GetType().ToString() : "null") + ".");

			return typed;
		}

		/// <summary>
		/// Calls the function on each component of the target that handles T: any component that
		/// implements it, a Behaviour only while enabled, and none while the object is inactive.
		/// An exception in a handler is logged and the others still run. Returns whether any
		/// component handled it.
		/// </summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = GetHandlers<T>(target);
			for (int i = 0; i < handlers.Count; i++)
			{
				try
				{
					functor(handlers[i], eventData);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		/// <summary>Sends the event to the first object from the root up that handles it, and returns that object.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			if (root == null)
				return null;

			List<Transform> chain = new List<Transform>();
			for (Transform t = root.transform; t != null; t = t.parent)
				chain.Add(t);

			foreach (Transform t in chain)
			{
				if (Execute(t.gameObject, eventData, callbackFunction))
					return t.gameObject;
			}
			return null;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
		{
			return GetHandlers<T>(go).Count > 0;
		}

		/// <summary>The first object, from the root up through its parents, that handles T.</summary>
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			if (root == null)
				return null;

			for (Transform t = root.transform; t != null; t = t.parent)
			{
				if (CanHandleEvent<T>(t.gameObject))
					return t.gameObject;
			}
			return null;
		}

		static List<T> GetHandlers<T>(GameObject go) where T : IEventSystemHandler
		{
			List<T> handlers = new List<T>();
			if (go == null || !go.activeInHierarchy)
				return handlers;

			List<Component> components = new List<Component>();
			go.GetComponents(typeof(Component), components);
			foreach (Component c in components)
			{
				if (!(c is T))
					continue;

				Behaviour behaviour = c as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
					continue;

				handlers.Add((T)(object)c);
			}
			return handlers;
		}
	}
}
