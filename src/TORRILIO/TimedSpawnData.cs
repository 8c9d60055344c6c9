/*
 * Keeps one timed spawn slot in a scene topped up to spawnCount living monsters of one character.
 * The spawner polls Update, which spawns once nextSpawnTime has passed and then recomputes that
 * time. SetMonsterDead removes the monster, records the death and recomputes the time.
 * OnLoadSpawnData adjusts the stored death times after a load and then recomputes.
 * CalcNextSpawnTime reads monsters, deathTimes, updatedTime and the schedule fields, and it has
 * two modes: respawn a set time after each death, or respawn on a daily clock grid.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using NorneFen;


namespace TORRILIO
{
    [System.Serializable]
    public class TimedSpawnData
    {
        public TimedSpawnData() { }

        public Scene scene;
        public bool isBoss;
        public bool isMimic;

        public int startHour = 0;
        public int startMinute = 0;

        [SerializeField]
        private int _repeatMinutes = 0;

        [TemplateAttribute(typeof(Character))]
        public Character spawnCharacter;
        public bool calcAfterDeath = true;      // false면 startHour/startMinute를 기준으로 repeatHours주기마다 스폰
        public bool enabled = true;
        public int spawnCount = 1;

        public List<DateTime> deathTimes = new List<DateTime>();
        public DateTime nextSpawnTime = DateTime.MinValue;  // 자동계산이므로 MakeDirty()하면 안됨 !!!
        public List<MonsterController> monsters = new List<MonsterController>();       // 죽으면 여기서 자동삭제 됨

        [NonSerialized]
        public DateTime updatedTime;        // 마지막으로 update한 시간

        // 주기, 초 단위로 계산
        public int repeatSeconds
        {
            get
            {
                // Without a scene or a self character the mimic discount cannot be looked up, so
                // the plain period is used.
                if (!scene || !D.selfCharacter)
                {
                    LogMon.LogError("TimedSpawnData.get_repeatMinutes error : no Scene or no SelfCharacter !!!");
                    return _repeatMinutes * 60;
                }

                if (!isMimic)
                    return _repeatMinutes * 60;
                else
                {
                    // The upgrade ratio shortens the period, for example 10 minutes with ratio 0.2
                    // gives 600 × 0.8 = 480 seconds.
                    float mimicRatio = D.selfCharacter.dungeonOffice.GetUpgradeValue(scene.templateId, DungeonOfficeFactor.MimicTime);
                    return Mathf.RoundToInt(_repeatMinutes * 60 * (1 - mimicRatio));
                }
            }
        }

        public int spawnedCount
        {
            get
            {
                return monsters.Count;
            }
        }

        public bool Update ( int dateSeconds, SceneSpawnManager spawner )
        {
            if (!enabled)
                return false;

            // This is stamped before the configuration checks, so the schedule mode of
            // CalcNextSpawnTime and the load logic measure from the latest poll.
            updatedTime = Clock.Now;

            if (!spawnCharacter || spawnCount == 0)
                return false;

            // 스폰해야할 갯수보다 적은 갯수가 스폰되어 있지 않다면 return
            if (spawnCount <= spawnedCount)
                return false;

            if (nextSpawnTime > Clock.Now)
                return false;

            if (calcAfterDeath)
            {
                // After-death mode revives one monster per due time, and the next due time then
                // comes from the following death.
                SpawnMonsters(1, spawner);
            }
            else
            {
                // Schedule mode fills the whole shortfall at once, for example spawnCount 3 with 1
                // alive spawns 2.
                SpawnMonsters(spawnCount - spawnedCount, spawner);
            }

            CalcNextSpawnTime();

            return true;
        }

        public void SpawnMonsters ( int count, SceneSpawnManager spawner )
        {
            if (!enabled)
                return;

            if (! spawnCharacter )
                return;

            for ( int i = 0; i < count; i++ )
            {
                MonsterController monster = spawner.SpawnMonster(spawnCharacter.templateId, this);
                if (!monster)
                {
                    LogMon.LogError("TimedSpawnData.SpawnMonsters () error : can't SpawnMonster (" + spawnCharacter.templateName + ") !!!");
                    // The loop stops at the first failure, so fewer than count monsters may be
                    // added, and spawnedCount reflects only those that were added.
                    break;
                }

                monster.isTimedMonster = true;
                monster.isMimic = isMimic;
                monster.isBoss = isBoss;
                monsters.Add( monster );
            }
        }

        //앱 나갔을때 죽었던 시간 저장해뒀다가, 들어왔을때 죽었던 시간 리젠(전부부활이건 아니건) 시간이 지났으면 부활시키기 (최고 50%확률로 부활)
        public void OnLoadSpawnData ( int spawnedCount, SceneSpawnManager spawner )
        {
            if (!enabled)
                return;

            DateTime nowTime = Clock.Now;
            // The time since the last poll limits how much of the offline gap counts toward the
            // chance below.
            float secAfterUpdate = (float)(nowTime - updatedTime).TotalSeconds;

            for ( int i = 0; i < deathTimes.Count; i++ )
            {
                float secAfterDeath = (float) ( nowTime - deathTimes[i] ).TotalSeconds;
                if (secAfterDeath > repeatSeconds)
                {
                    // An example with a 600 s period, a death 1500 s ago and a last poll 400 s
                    // ago: overTime = min(400, 900) = 400, so deathRatio = 400/600/2 ≈ 0.33.
                    float overTime = Mathf.Min(secAfterUpdate, secAfterDeath - repeatSeconds);
                    float deathRatio = Mathf.Min(0.5f, overTime / repeatSeconds / 2);

                    if (UnityEngine.Random.Range(0f, 1f) < deathRatio)
                    {
                        float simOverTime = Mathf.Min( repeatSeconds, overTime );
                        // The new death time falls less than one period before now, so this slot
                        // is not yet due and its respawn moves later.
                        deathTimes[i] = nowTime.AddSeconds(-UnityEngine.Random.Range(0, simOverTime));        // 일부러 죽은날짜 수정

                        if ( AppManager.debugMode )
                            LogMon.Log("SceneSpawnManager.OnLoadSpawnData() : SecAfterUpdate (" + secAfterUpdate.ToString() + "),UpdatedTime (" + updatedTime.ToString() + "),Now (" + nowTime.ToString() + "),DeathRatio (" + deathRatio.ToString() + "),Sim DeathTime (" + simOverTime.ToString() + ")");
                    }
                }
            }

            // Oldest death must come first, because CalcNextSpawnTime uses the oldest death still
            // awaiting a respawn as the next due time.
            deathTimes.Sort();
            CalcNextSpawnTime();
        }


        public void CalcNextSpawnTime()
        {
            if (!enabled)
                return;

            if (!spawnCharacter || spawnCount == 0)
            {
                this.nextSpawnTime = DateTime.MaxValue;        // 설정 잘못되어 있으면 nextSpawnTime 갱신안됨
                return;
            }

            // The branch yields MaxValue while the slot is full, which means nothing is due. It
            // yields MinValue while fewer deaths are recorded than spawnCount, which means it is
            // due at once. Otherwise it is a recorded death plus one period.
            if (calcAfterDeath)
            {
                // 주기마다 리젠되므로, 죽은시간 지나면 갱신
                if (spawnedCount >= spawnCount)      // 스폰몹이 있으면 끝 !!!
                    this.nextSpawnTime = DateTime.MaxValue;
                else if (deathTimes.Count < spawnCount)
                    this.nextSpawnTime = DateTime.MinValue;
                else
                    this.nextSpawnTime = deathTimes[deathTimes.Count - (spawnCount - spawnedCount)] + TimeSpan.FromSeconds( repeatSeconds );
            }
            else
            {
                // The period is clamped to at least one minute so the division below cannot be by
                // zero.
                int repeatMinutes = Mathf.Max(1, repeatSeconds / 60);
                // With start 06:00 (360) and a period of 120: at 09:30 (570), (570−360)/120 = 1,
                // so the next time is 360 + 240 = 10:00. At 05:00 the count is −1, so the next
                // time is 06:00. At 23:30 the result reaches 1440, so the next day's 06:00 is
                // used.
                int curMinute = Mathf.FloorToInt((float)(updatedTime - updatedTime.Date).TotalMinutes);
                int startMinutes = startHour * 60 + startMinute;     // 지금날짜의 갱신할 시간
                int curRepeatCount = ((curMinute < startMinutes) ? -1 : (curMinute - startMinutes) / repeatMinutes);    // 주어진시간이 안되었으면 오늘하지마
                TimeSpan timeSpan = TimeSpan.FromMinutes(startMinutes + repeatMinutes * (curRepeatCount + 1));
                if (timeSpan.TotalDays >= 1)      // 오늘 갱신할 시간이 넘긴 경우
                    this.nextSpawnTime = updatedTime.Date + TimeSpan.FromDays(1) + TimeSpan.FromMinutes(startMinutes);
                else
                    this.nextSpawnTime = updatedTime.Date + timeSpan;
            }
        }

        public void SetMonsterDead ( MonsterController monster, SceneSpawnManager spawner )
        {
            monsters.Remove( monster );
            deathTimes.Add( Clock.Now );
            // Index 0 holds the oldest entry because deaths are appended at Clock.Now, so the list
            // keeps only the latest spawnCount deaths.
            while( deathTimes.Count > spawnCount )
                deathTimes.RemoveAt( 0 );

            this.CalcNextSpawnTime();
            spawner.scene.spawnData.MakeDirty();
        }
    }
}
