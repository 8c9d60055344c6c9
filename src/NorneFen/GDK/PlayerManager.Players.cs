using System;
using UnityEngine;

namespace NorneFen.GDK
{
    public partial class PlayerManager
    {
        /// <summary>
        /// The player of that user id, made from the prefab (the default player prefab when none
        /// is given) the first time, with the user id as its instance id and its user.
        /// </summary>
        public T AddPlayer<T>(Guid userId, T prefab) where T : Player
        {
            Player player = this.GetInstance(userId);
            if (player)
                return player as T;

            Player template = prefab ? prefab : this.defaultPlayerPrefab;
            if (!template)
            {
                LogMon.LogError("PlayerManager.AddPlayer() error : no player prefab !!!");
                return null;
            }

            player = this.CreateInstance(template.templateId, userId);
            if (player)
                player.userId = userId;
            return player as T;
        }
    }
}
