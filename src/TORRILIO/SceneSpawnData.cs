/*
 * Persists one scene's timed spawn state as login-user data, with Newtonsoft.Json in opt-in mode
 * writing only sceneId and timedSpawnList. The storage key is the prefix plus the scene id, which
 * comes from the attached Scene's templateId when one is set and otherwise from the stored value.
 * SaveData copies the spawn manager's entries into TimedData snapshots before the base save.
 * LoadData lets the base fill the fields, then writes the snapshots back onto the spawn manager
 * entries by index, so the scene must be assigned before loading for the restore step to run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using NorneFen;
using NorneFen.Network;

namespace TORRILIO
{
    [JsonObjectAttribute (MemberSerialization.OptIn)]
    public class SceneSpawnData : LoginUserDataBase
    {
        public const string PREFIX = "SceneSpawnData_";
        private Scene mScene;
        private string mSceneId;

        public override string KEY { get { return MakeKEY (this); } }
        /// <summary>
        /// Null when there is no self player.
        /// </summary>
        public override LoginUser loginUser { get { return D.selfPlayer ? D.selfPlayer.loginUser : null; } }

        public Scene scene
        {
            get { return mScene; }
            set
            {
                // A second assignment is logged as an error but still replaces the scene.
                if (mScene)
                    LogMon.LogError ("SceneSpawnData.set_scene error : scene is already set (" + mScene.templateId + ") !!!");
                mScene = value;
            }
        }

        [JsonProperty]
        public string sceneId
        {
            get { return scene ? scene.templateId.ToString () : mSceneId; }
            set
            {
                // The value is stored even when it differs from the scene's id, but while a scene
                // is set the getter keeps returning the scene's id.
                mSceneId = value;
                if (scene)
                {
                    if (scene.templateId.ToString () != value)
                        LogMon.LogError ("SceneSpawnData.set_sceneId error : input value (" + value + ") is not same as scene.templateId (" + scene.templateId + ") !!!");
                }
            }
        }

        [JsonProperty]
        public List<TimedData> timedSpawnList = new List<TimedData> ();

        public static string MakeKEY (SceneSpawnData data)
        {
            // No id gives an empty key; an id of "12" gives "SceneSpawnData_12".
            if (string.IsNullOrEmpty (data.sceneId))
                return string.Empty;
            return PREFIX + data.sceneId;
        }
        public override void SaveData (bool forceSave)
        {
            // Cleared first so repeated saves don't pile up entries; with no scene or spawn
            // manager an empty list is saved.
            timedSpawnList.Clear ();
            if (scene && scene.spawnManager)
            {
                for (int i = 0; i < scene.spawnManager.timedSpawnList.Count; i++)
                {
                    TimedSpawnData spawn = scene.spawnManager.timedSpawnList [i];
                    TimedData data = new TimedData ();
                    data.Set (spawn);
                    timedSpawnList.Add (data);
                }
            }
            base.SaveData (forceSave);
        }
        public override bool LoadData (string key, DataStorageValue storageValue)
        {
            if (!base.LoadData (key, storageValue))
                return false;
            // saved spawn timer
            if (scene && scene.spawnManager)
            {
                // Entries pair up by position and the loop stops at the shorter list: with 5 live
                // entries and 3 saved, only the first 3 are restored.
                for (int i = 0; i < scene.spawnManager.timedSpawnList.Count && i < timedSpawnList.Count; i++)
                {
                    TimedSpawnData spawn = scene.spawnManager.timedSpawnList [i];
                    spawn.updatedTime = timedSpawnList [i].updatedTime;
                    spawn.deathTimes.Clear ();
                    spawn.deathTimes.AddRange (timedSpawnList [i].deathTimes);
                    // The saved count goes to OnLoadSpawnData instead of being assigned directly,
                    // so the spawn entry handles it together with its manager.
                    spawn.OnLoadSpawnData (timedSpawnList [i].spawnedCount, scene.spawnManager);
                }
            }
            return true;
        }

        [JsonObjectAttribute (MemberSerialization.OptIn)]
        public struct TimedData
        {
            [JsonProperty]
            public DateTime updatedTime;
            [JsonProperty]
            public List<DateTime> deathTimes;
            [JsonProperty]
            public int spawnedCount;
            public TimedData (DateTime time, List<DateTime> times, int count)
            {
                updatedTime = time;
                // Copies the list so later changes to the caller's list don't alter this snapshot.
                deathTimes = new List<DateTime> (times);
                spawnedCount = count;
            }
            public void Set (TimedSpawnData spawn)
            {
                updatedTime = spawn.updatedTime;
                // A default-constructed struct has a null list, so one is created on first use.
                if (deathTimes == null)
                    deathTimes = new List<DateTime> ();
                else
                    deathTimes.Clear ();
                deathTimes.AddRange (spawn.deathTimes);
                spawnedCount = spawn.spawnedCount;
            }
        }
    }
}
