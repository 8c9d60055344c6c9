using System;
using System.Collections.Generic;
using NorneFen;
using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// A character's record of its fights, kept on a child object of the character: deaths, PK
	/// fights and hunting runs, each a CombatEvent with the items that changed hands. PK fights and
	/// hunting runs stay open (isPlaying) while they go on and are committed when they end.
	/// combatEventList is the view of the record that RefreshCombatEvents builds, oldest first.
	/// </summary>
	public class CombatHistory : DataContainer
	{
		#region Fields

		/// <summary>
		/// The oldest committed events are dropped beyond this count.
		/// </summary>
		public int maxEventCount = 100;

		/// <summary>
		/// The events as RefreshCombatEvents last listed them, oldest first.
		/// </summary>
		[NonSerialized]
		[DataObservable]
		public List<CombatEvent> combatEventList = new List<CombatEvent>();

		List<CombatEvent> mCombatEvents = new List<CombatEvent>();

		#endregion

		#region Properties

		/// <summary>
		/// The event recorded last, committed or not.
		/// </summary>
		[DataObservable]
		public CombatEvent lastCombatEvent
		{
			get { return mCombatEvents.Count > 0 ? mCombatEvents[mCombatEvents.Count - 1] : null; }
		}

		#endregion

		#region Mono

		protected virtual void OnDestroy()
		{
			combatEventList.Clear();
			for (int i = 0; i < mCombatEvents.Count; i++)
				mCombatEvents[i].Dispose();
			mCombatEvents.Clear();
		}

		#endregion

		#region List

		/// <summary>
		/// Lists the events by time, oldest first; open ones only with includePlaying.
		/// </summary>
		public void RefreshCombatEvents(bool includePlaying)
		{
			combatEventList.Clear();
			for (int i = 0; i < mCombatEvents.Count; i++)
			{
				CombatEvent combatEvent = mCombatEvents[i];
				if (!includePlaying && combatEvent.isPlaying)
					continue;

				// Inserted after every event that is not later, so events of the same time keep
				// the order they were recorded in.
				int index = combatEventList.Count;
				while (index > 0 && combatEventList[index - 1].utcTime > combatEvent.utcTime)
					index--;
				combatEventList.Insert(index, combatEvent);
			}

			this.UpdateData("combatEventList", combatEventList);
		}

		CombatEvent AddEvent(Character vsCharacter, Scene scene, CombatResult result, bool isAutoPlay, bool isPlaying, DateTime utcTime)
		{
			CombatEvent combatEvent = CombatEvent.New();
			combatEvent.vsCharacter = vsCharacter;
			combatEvent.sceneId = scene ? scene.templateId : Guid.Empty;
			combatEvent.result = result;
			combatEvent.isAutoPlay = isAutoPlay;
			combatEvent.isPlaying = isPlaying;
			combatEvent.utcTime = utcTime;
			combatEvent.Validate();

			mCombatEvents.Add(combatEvent);
			TrimEvents();

			this.UpdateData("lastCombatEvent", lastCombatEvent);
			return combatEvent;
		}

		void TrimEvents()
		{
			for (int i = 0; i < mCombatEvents.Count && mCombatEvents.Count > maxEventCount; )
			{
				CombatEvent combatEvent = mCombatEvents[i];
				if (combatEvent.isPlaying)
				{
					i++;
					continue;
				}

				mCombatEvents.RemoveAt(i);
				combatEventList.Remove(combatEvent);
				combatEvent.Dispose();
			}
		}

		void AddDropItems(CombatEvent combatEvent, List<Item> items)
		{
			if (items == null)
				return;

			for (int i = 0; i < items.Count; i++)
			{
				Item item = items[i];
				if (item)
					combatEvent.AddDropItem(item.templateId, item.itemCount, this);
			}
		}

		#endregion

		#region Combat

		/// <summary>
		/// Records a finished fight, a death for example, with the items it cost or gave.
		/// </summary>
		public CombatEvent AddCombatEvent(Character vsCharacter, Scene scene, CombatResult result, List<Item> items, bool isAutoPlay, DateTime utcTime)
		{
			CombatEvent combatEvent = AddEvent(vsCharacter, scene, result, isAutoPlay, false, utcTime);
			AddDropItems(combatEvent, items);
			return combatEvent;
		}

		#endregion

		#region PK

		CombatEvent FindPKingEvent(Guid vsCharacterId)
		{
			for (int i = mCombatEvents.Count - 1; i >= 0; i--)
			{
				CombatEvent combatEvent = mCombatEvents[i];
				if (combatEvent.isPlaying && combatEvent.result == CombatResult.PKing && combatEvent.vsCharacterId == vsCharacterId)
					return combatEvent;
			}
			return null;
		}

		/// <summary>
		/// Opens the PK fight with vsCharacter, or gives the one already open.
		/// </summary>
		public CombatEvent AddPKEvent(Character vsCharacter, Scene scene, DateTime utcTime)
		{
			if (!vsCharacter)
				return null;

			CombatEvent combatEvent = FindPKingEvent(vsCharacter.instanceId);
			if (combatEvent != null)
				return combatEvent;

			return AddEvent(vsCharacter, scene, CombatResult.PKing, false, true, utcTime);
		}

		/// <summary>
		/// Adds an item to the open PK fight with the character; false when there is none.
		/// </summary>
		public bool AddPKItem(Guid vsCharacterId, Guid itemId, int itemCount, DateTime utcTime)
		{
			CombatEvent combatEvent = FindPKingEvent(vsCharacterId);
			if (combatEvent == null)
				return false;

			return combatEvent.AddDropItem(itemId, itemCount, this);
		}

		/// <summary>
		/// Ends the PK fight with vsCharacter with its result and the items that changed hands; a
		/// fight that was never opened is recorded as it ends. The self player's opens the dialog
		/// of the PK's end.
		/// </summary>
		public CombatEvent CommitPKEvent(Character vsCharacter, Scene scene, CombatResult result, List<Item> dropItems, DateTime utcTime)
		{
			CombatEvent combatEvent = vsCharacter ? FindPKingEvent(vsCharacter.instanceId) : null;
			if (combatEvent == null)
				combatEvent = AddEvent(vsCharacter, scene, result, false, false, utcTime);

			combatEvent.result = result;
			combatEvent.isPlaying = false;
			if (scene)
				combatEvent.sceneId = scene.templateId;
			AddDropItems(combatEvent, dropItems);

			this.UpdateData("lastCombatEvent", lastCombatEvent);
			// The self player is shown how a PK it played ended; a simulated one is shown with the
			// auto-play's rewards.
			if (D.selfCharacter && D.selfCharacter.combatHistory == this && !D.selfController.isSimulating)
				UIDlgEventKill.Play(combatEvent);
			return combatEvent;
		}

		/// <summary>
		/// Ends every open PK fight with the result.
		/// </summary>
		public void CommitPKingEvents(CombatResult result)
		{
			for (int i = 0; i < mCombatEvents.Count; i++)
			{
				CombatEvent combatEvent = mCombatEvents[i];
				if (combatEvent.isPlaying && combatEvent.result == CombatResult.PKing)
				{
					combatEvent.result = result;
					combatEvent.isPlaying = false;
				}
			}

			TrimEvents();
		}

		/// <summary>
		/// Ends every open PK fight as won or lost.
		/// </summary>
		public void CommitPKingEvent(bool isWon)
		{
			CommitPKingEvents(isWon ? CombatResult.PK_Win : CombatResult.PK_Lose);
		}

		#endregion

		#region Hunting

		CombatEvent FindHuntingEvent(Scene scene)
		{
			for (int i = mCombatEvents.Count - 1; i >= 0; i--)
			{
				CombatEvent combatEvent = mCombatEvents[i];
				if (combatEvent.isPlaying && combatEvent.result == CombatResult.Hunting
					&& (!scene || combatEvent.sceneId == scene.templateId))
					return combatEvent;
			}
			return null;
		}

		/// <summary>
		/// Adds an item picked up while hunting in the scene to its open hunting run; a run in
		/// another scene is committed and a new one opened.
		/// </summary>
		public bool AddHuntingItem(Scene scene, Guid itemId, int itemCount, DateTime utcTime)
		{
			CombatEvent combatEvent = FindHuntingEvent(scene);
			if (combatEvent == null)
			{
				CommitHuntingEvent();
				combatEvent = AddEvent(null, scene, CombatResult.Hunting, false, true, utcTime);
			}

			return combatEvent.AddDropItem(itemId, itemCount, this);
		}

		/// <summary>
		/// Ends the open hunting runs: those in the scene, or all of them when it is null.
		/// </summary>
		public void CommitHuntingEvent(Scene scene = null)
		{
			for (int i = 0; i < mCombatEvents.Count; i++)
			{
				CombatEvent combatEvent = mCombatEvents[i];
				if (combatEvent.isPlaying && combatEvent.result == CombatResult.Hunting
					&& (!scene || combatEvent.sceneId == scene.templateId))
				{
					combatEvent.isPlaying = false;
				}
			}

			TrimEvents();
		}

		#endregion
	}
}
