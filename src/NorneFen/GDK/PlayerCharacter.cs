/*
 * Component pairing a Character with a Player; assigning a different Player refreshes it through
 * UpdateData.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    public class PlayerCharacter : MonoBehaviour
    {
	    public Character character;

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
