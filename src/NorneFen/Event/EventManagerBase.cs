using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.GDK;

namespace NorneFen.Event
{
	/// <summary>
	/// The event manager singleton, whatever its event type; it also throws the popup events,
	/// whose templates are its children, named after their events.
	/// </summary>
	public abstract class EventManagerBase : ManagerBase<EventManagerBase>
	{
		protected List<PopupEvent> mThrownPopupEvents = new List<PopupEvent>();

		/// <summary>
		/// The event types the manager knows, for pickers of [EventType] fields.
		/// </summary>
		public abstract IList GetEventTypes();

		/// <summary>
		/// The popup event template of that name among the children, inactive ones too (thrown
		/// copies keep the "(Clone)" name).
		/// </summary>
		protected PopupEvent GetPopupEventTemplate(string eventName)
		{
			PopupEvent[] templates = GetComponentsInChildren<PopupEvent>(true);
			for (int i = 0; i < templates.Length; ++i)
			{
				if (templates[i].name == eventName)
					return templates[i];
			}

			return null;
		}

		/// <summary>
		/// Throws a copy of the popup event template named eventName for owner and returns it, or
		/// null when there is no such template of type T. An event that shows once, thrown before for
		/// owner, is not thrown again: that copy is returned.
		/// </summary>
		public T ThrowPopupEvent<T>(string eventName, Character owner) where T : PopupEvent
		{
			T template = GetPopupEventTemplate(eventName) as T;
			if (!template)
			{
				LogMon.LogError("EventManagerBase.ThrowPopupEvent() error : can't find popup event (" + eventName + ") of type (" + typeof(T).Name + ") !!!", this);
				return null;
			}

			mThrownPopupEvents.RemoveAll(thrown => !thrown);
			T shown = mThrownPopupEvents.Find(thrown => thrown.showsOnce && thrown.owner == owner && thrown.name == eventName + "(Clone)") as T;
			if (shown)
				return shown;

			T popupEvent = Instantiate(template, transform, false);
			mThrownPopupEvents.Add(popupEvent);

			popupEvent.Throw(owner);
			return popupEvent;
		}

		/// <summary>
		/// Points the thrown popup events of the character's instance at this character object,
		/// for a character set up again.
		/// </summary>
		public void RefreshPopupEvents(Character character)
		{
			if (!character)
				return;

			mThrownPopupEvents.RemoveAll(thrown => !thrown);
			for (int i = 0; i < mThrownPopupEvents.Count; ++i)
			{
				Character owner = mThrownPopupEvents[i].owner;
				if (!ReferenceEquals(owner, null) && owner.instanceId == character.instanceId)
					mThrownPopupEvents[i].owner = character;
			}
		}
	}
}
