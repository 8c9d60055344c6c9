/*
 * Singleton manager of Player instances keyed by user id, with Player templates, a data sheet and
 * one tracked self player. AddSelfPlayer prefers the logged-in user's id over the id passed in,
 * refuses an empty id, and creates the player from selfPlayerPrefab.
 */
using System;
using UnityEngine;

namespace NorneFen.GDK
{
    public partial class PlayerManager : TemplateAndInstanceManager<Player>
    {
        /// <summary>
        /// Null when the registered manager is not a PlayerManager.
        /// </summary>
        public static new PlayerManager instance { get { return TemplateAndInstanceManager<Player>.instance as PlayerManager; } }

        public override string templateType { get { return "Player"; } }

        [DataSheet]
        public PlayerDataSheet _dataSheet = new PlayerDataSheet();
        public override TemplateDataSheet<Player> dataSheet { get { return this._dataSheet; } }

        [Template(typeof(Player))]
        public Player defaultPlayerPrefab;
        
        [Template(typeof(Player))]
        public Player selfPlayerPrefab;
        
        protected Player mSelfPlayer = null;
        [DataObservable]
        public Player selfPlayer { get { return this.mSelfPlayer; } }
        
        public T AddSelfPlayer<T>(System.Guid userId) where T : Player
        {
            // The logged-in user's id overrides the argument whenever it is available.
            if(LoginManager.instance && LoginManager.instance.selfUser != null)
            {
                userId = LoginManager.instance.selfUser.userId;
            }
            
            if(userId == System.Guid.Empty)
            {
                LogMon.LogError("PlayerManager.AddSelfPlayer() error : userId is empty !!!");
                
                return null;
            }
            
            // If selfPlayerPrefab is not a T, the cast passes null as the prefab.
            this.mSelfPlayer = this.AddPlayer<T>(userId, this.selfPlayerPrefab as T);
            
            return this.mSelfPlayer as T;
        }

        public T AddPlayer<T>(System.Guid userId) where T : Player
        {
            // Passes no prefab.
            return this.AddPlayer<T>(userId, null);
        }
        
        public Player GetPlayer(System.Guid userId)
        {
            return this.GetInstance(userId);
        }
        
        public bool RemovePlayer(System.Guid userId)
        {
            Player player = this.GetInstance(userId);
            
            if(!player)
            {
                // False when no player has this user id.
                return false;
            }
            
            this.RemoveInstance(player);

            return true;
        }

        public void Clear()
        {
            this.ClearInstance();
        }
    }
}
