/*
 * Tracks how much threat each other character has built up against one owner character. AddAggro
 * creates pooled entries and keeps them in a dictionary, a plain list and two sorted lists. Update
 * runs at most once per second: it scales decay by the owner's MaxHP and the elapsed time, and
 * drops entries whose character is gone or whose points run out. Queries read the list sorted by
 * points or the list sorted by last-hit time. Every add or remove must touch all four collections
 * so they stay in step.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NorneFen;

namespace TORRILIO
{
	/// <summary>
	/// One threat record, keyed by a character's instanceId and recycled through the object pool.
	/// </summary>
	[Serializable]
	public class AggroEntry
	{
		public Guid characterId;
        public float aggroPoint;
		/// <summary>
		/// Set on each AddAggro and used to order the recency list, while lastUpdateTime marks the
		/// last decay step.
		/// </summary>
		public float lastAggroTime;
		public float lastUpdateTime;

		/// <summary>
		/// Resolves the id on every read and yields null if the instance is missing or is not a
		/// Character.
		/// </summary>
		public Character character
		{
			get
			{
                return CharacterManager.instance.GetInstance(characterId) as Character;
			}
		}
        public static AggroEntry New()
        {
            return ObjectPoolManager.New<AggroEntry>(int.MaxValue);
        }
        /// <summary>
        /// Clears the fields and returns the entry to the pool, so no collection may still hold it
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            this.characterId = Guid.Empty;
            this.aggroPoint = 0;
            this.lastAggroTime = 0;
            this.lastUpdateTime = 0;
            ObjectPoolManager.Return(this);
        }
	}

	[Serializable]
	public class AggroList
	{
        [NonSerialized]
        public Character owner;
        /// <summary>
        /// Fraction of the owner's MaxHP that each entry loses per second of elapsed time.
        /// </summary>
        public float aggroDecreaseScale = 0.1f;

        public List<AggroEntry> entryList = new List<AggroEntry>();
        private List<AggroEntry> mMostAggroList = new List<AggroEntry>();
        private List<AggroEntry> mLastAggroList = new List<AggroEntry>();

        public Dictionary<Guid, AggroEntry> entryDict = new Dictionary<Guid, AggroEntry>();
        private float mLastUpdateTime = 0f;

		public List<AggroEntry> mostAggroList
		{
			get
			{
				return this.mMostAggroList;
			}
		}

		public bool hasAggro
		{
			get
			{
				return entryList.Count > 0;
			}
		}

        public void AddAggro(Character character, float aggroPoint)
        {
            // Null or destroyed characters are ignored, using Unity's object truth test.
            if (!character) return;

            AggroEntry entry;
            if (!entryDict.TryGetValue(character.instanceId, out entry))
            {
                entry = AggroEntry.New();

                entry.characterId = character.instanceId;
                // Starts the decay clock at creation, so the first Update decays only the time
                // since the entry was added.
                entry.lastUpdateTime = Time.time;

                entryDict.Add(character.instanceId, entry);
                entryList.Add(entry);
                mMostAggroList.Add(entry);
                mLastAggroList.Add(entry);
            }

            entry.aggroPoint += aggroPoint;
            entry.lastAggroTime = Time.time;

            if (character.actor && character.actor.debug)
            {
                ShowDebugInfo(character, entry);
            }

            // Both lists are re-sorted on every add, which keeps the query methods free of
            // sorting.
            mMostAggroList.Sort(CompareByPoint);
            mLastAggroList.Sort(CompareByTime);
        }

        public void Clear()
        {
            // Entries go back to the pool before the collections are emptied.
            for (int i = 0; i < entryList.Count; i++)
            {
                entryList[i].Dispose();
            }
            entryDict.Clear();
            entryList.Clear();
            mMostAggroList.Clear();
            mLastAggroList.Clear();
        }

        public void Update()
        {
            // Limits the decay pass to about once per second; deltaTime below still measures the
            // real gap.
            if (Time.time - mLastUpdateTime < 1f) {
                return;
            }
            mLastUpdateTime = Time.time;

            for (int i = 0; i < entryList.Count; ++i)
            {
                AggroEntry entry = entryList[i];
                Character character = entry.character;

                if (!character)
                {
                    entryDict.Remove(entry.characterId);
                    // Stepping i back keeps the loop from skipping the element that shifts into
                    // this slot.
                    entryList.RemoveAt(i--);
                    mMostAggroList.Remove(entry);
                    mLastAggroList.Remove(entry);
                    entry.Dispose();
                    continue;
                }

                float deltaTime = Time.time - entry.lastUpdateTime;
                // For example, with scale 0.1, MaxHP 1000 and deltaTime 1, the amount is 100, so
                // 250 points fall to 150 and 80 points remove the entry.
                float amount = aggroDecreaseScale * owner.pointContainer.MaxHP * deltaTime;

                if (entry.aggroPoint <= amount)
                {
                    entryDict.Remove(entry.characterId);
                    entryList.RemoveAt(i--);
                    mMostAggroList.Remove(entry);
                    mLastAggroList.Remove(entry);
                    // The controller is told only when decay removes an entry, not when the
                    // character vanished or RemoveAggro was called.
                    owner.controller.RemovedAggro(character);
                    entry.Dispose();
                    continue;
                }

                entry.aggroPoint -= amount;
                entry.lastUpdateTime = Time.time;

                if (character.actor && character.actor.debug)
                {
                    ShowDebugInfo(character, entry);
                }
            }

            // Only the points order can change here, because Update never changes lastAggroTime.
            if (mMostAggroList.Count > 0)
            {
                mMostAggroList.Sort(CompareByPoint);
            }
        }

        private void ShowDebugInfo(Character character, AggroEntry entry)
        {
        }

		public AggroEntry GetAggro(Guid characterId)
		{
            AggroEntry outEntry;
            if (!entryDict.TryGetValue(characterId, out outEntry))
            {
                return null;
            }
            return outEntry;
		}

		public float GetAggroPoint(Guid characterId)
		{
			AggroEntry entry = GetAggro(characterId);
			return entry == null ? 0f : entry.aggroPoint;
		}

        public bool RemoveAggro(Guid characterId)
        {
            AggroEntry entry = GetAggro(characterId);
            if (entry == null) return false;

            entryDict.Remove(characterId);
            entryList.Remove(entry);
            mMostAggroList.Remove(entry);
            mLastAggroList.Remove(entry);
            entry.Dispose();

            return true;
        }

        /// <summary>
        /// Returns the most recently hit living character that still has positive points, skipping
        /// the rest.
        /// </summary>
        public Character GetLastAggroCharacter()
        {
            for (int i = 0; i < mLastAggroList.Count; ++i)
            {
                if (mLastAggroList[i].aggroPoint <= 0)
                {
                    continue;
                }

                Character character = mLastAggroList[i].character;
                if (character)
                {
                    return character;
                }
            }
            return null;
        }

        /// <summary>
        /// Newest first, so index 0 is the latest hit.
        /// </summary>
        private int CompareByTime(AggroEntry e1, AggroEntry e2)
        {
            if (e1.lastAggroTime > e2.lastAggroTime)
            {
                return -1;
            }

            if (e1.lastAggroTime < e2.lastAggroTime)
            {
                return 1;
            }

            return 0;
        }

		public Character FindMostAggroCharacter(Predicate<Character> predicate)
		{
            for (int i = 0; i < mMostAggroList.Count; ++i)
            {
                // The list is sorted by points in descending order, so the first non-positive
                // entry means none follow.
                if (mMostAggroList[i].aggroPoint <= 0) {
                    break;
                }

                Character character = mMostAggroList[i].character;
                if (!character) {
                    continue;
                }

                if (predicate.Invoke(character))
                {
                    return character;
                }
            }
			return null;
		}

		/// <summary>
		/// Copies every entry in points order, including those whose characters are dead or
		/// missing.
		/// </summary>
		public void GetMostAggroCharacters(List<AggroEntry> aggroList)
		{
			aggroList.Clear();

			for (int i = 0; i < mMostAggroList.Count; ++i) {
				aggroList.Add ( mMostAggroList[i] );
			}
		}

		public Character GetMostAggroCharacter()
		{
			return GetMostAggroCharacter (false);
		}

		public Character GetMostAggroCharacter(bool ignoreDead)
		{
			for (int i = 0; i < mMostAggroList.Count; ++i)
			{
                if (mMostAggroList[i].aggroPoint <= 0)
                {
                    break;
                }

				Character character = mMostAggroList[i].character;
                if (!character)
                {
                    continue;
                }

				// Passing true returns the top character even when it is dead.
				if (ignoreDead || character.status != CharacterStatus.Dead)
				{
					return character;
				}
			}
			return null;
		}

        /// <summary>
        /// Highest points first; List.Sort is unstable, so tied entries have no fixed order.
        /// </summary>
        private int CompareByPoint(AggroEntry e1, AggroEntry e2)
        {
            if (e1.aggroPoint > e2.aggroPoint)
            {
                return -1;
            }

            if (e1.aggroPoint < e2.aggroPoint)
            {
                return 1;
            }

            return 0;
        }
	}
}
