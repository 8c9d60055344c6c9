/*
 * Restores monster HP for time the app spent paused. On pause it records the current UTC time. On
 * resume it measures the seconds since then, and if the gap reaches hpRestoreTime it logs the
 * pause and raises the HP rate of every spawned monster.
 */
using System;
using NorneFen;
using UnityEngine;

namespace TORRILIO
{
    public class AbusingManager : ManagerBase<AbusingManager>
    {
        public float hpRestoreTime = 2f;

        /// <summary>
        /// UTC time of the last pause or resume, read on resume to get the paused duration.
        /// </summary>
        private DateTime mLastUpdatedTime;

        #region CallbackFunctions

        protected virtual void OnApplicationPause(bool pause)
        {
            if (!D.selfScene || !D.selfScene.spawnManager)
                return;

            if (pause) // 게임중지. 게임중지 진행시 시간값을 저장한다.
            {
                mLastUpdatedTime = Clock.UtcNow;
            }
            else // 게임재시작
            {
                var utcTime = Clock.UtcNow;
                var passedTime = (float)(utcTime - mLastUpdatedTime).TotalSeconds;
                if (hpRestoreTime <= passedTime)
                {
                    $"AbusingManager.OnApplicationPase() : paused time{passedTime}"
                        .Log();
                    D.selfCharacter.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Information, "PauseGame",
                        string.Empty, "PausedTime", passedTime.ToString());
                    var spawnedCharacterList = D.selfScene.spawnManager.spawnedCharacters;
                    for (var i = 0; i < spawnedCharacterList.Count; i++)
                    {
                        var spawnedCharacter = spawnedCharacterList[i];
                        if (!spawnedCharacter || !spawnedCharacter.isMonster)
                            continue;
                        // Adds 0.03 per paused second; for example, a 10-second pause adds 0.3 to
                        // HPRate.
                        spawnedCharacter.pointContainer.HPRate += 0.03f * passedTime;
                    }
                }

                // Refreshed on every resume, whether or not HP was restored.
                mLastUpdatedTime = Clock.UtcNow;
            }
        }

        #endregion
    }
}
