/*
 * Spawner that rolls spawn entries with the configured dice mode and turns each rolled entry's
 * template Character into a fresh instance. SpawnCharacters fills a reusable scratch list through
 * DiceFixedCount or DiceCount. It then asks CharacterManager for a new instance of each entry's
 * template with a new Guid and appends it to the caller's list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace NorneFen.GDK
{
    [Serializable]
    public class CharacterSpawnData : ObjectSpawnDataBase
    {
        public Character character;
    }

    [AddComponentMenu("NorneFen/NorneFen.GDK.CharacterSpawner")]
    public class CharacterSpawner : ObjectSpawnerGeneric_M<CharacterSpawnData>
    {
        public enum DiceType
        {
            Each,
            FixedCount,
        }

        public DiceType diceType;

        /// <summary>
        /// Scratch list reused by every SpawnCharacters call and cleared at its start.
        /// </summary>
        List<CharacterSpawnData> mSpawnCharacters = new List<CharacterSpawnData>();

        public void SpawnCharacters<T>(int count, List<T> spawnList, bool clear = true)
        where T : Character
        {
            // With clear set to false, new instances are appended after whatever the caller's list
            // already holds.
            if (clear)
                spawnList.Clear();

            mSpawnCharacters.Clear();
            {
                if (diceType == DiceType.FixedCount)
                    DiceFixedCount(mSpawnCharacters, count, true);
                else
                    DiceCount(mSpawnCharacters, count, true);
            }

            for (int i = 0; i < mSpawnCharacters.Count; i++)
            {
                CharacterSpawnData spawnData = mSpawnCharacters[i];
                T templateCharacter = spawnData.character as T;

                // Entries whose character is missing or not of type T are logged and skipped, so
                // spawnList can gain fewer items than were rolled.
                if (!templateCharacter)
                {
                    LogMon.LogError("CharacterSpawner.GetSpawnCharacters() error : CharacterSpawnData.character is not " + typeof(T) + " !!!");
                    continue;
                }

                T spawnCharacter = CharacterManager.instance.CreateInstance(templateCharacter.templateId, Guid.NewGuid()) as T;

                spawnList.Add(spawnCharacter);
            }
        }
    }
}
