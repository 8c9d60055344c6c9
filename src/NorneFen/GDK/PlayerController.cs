/*
 * Character controller that also holds a Player; assigning a different Player calls its
 * UpdateData, while reassigning the same one does nothing, and null just clears it.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.PlayerController")]
    public class PlayerController : CharController
    {
        Player mPlayer;

        public Player player
        {
            set
            {
                if (mPlayer == value)
                    return;

                mPlayer = value;

                if (mPlayer)
                    mPlayer.UpdateData();
            }

            get { return mPlayer; }
        }
    }
}
