/*
 * Exposes a list row's template as a Character and whether its hunting reward can be claimed.
 */
using UnityEngine;
using UnityEngine.UI;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
	public class UICharacterListItem : UITemplateListItem
	{
		[DataObservable]
		public Character character
		{
			get
			{
				return this.template as Character;
			}
		}

		[DataObservable]
		public bool canReceiveReward
		{
			get
			{
				// Rows past the list's size report false; rows without a character template report
				// true.
				if( !templateList || pagedIndex >= templateList.size )
				{
					return false;
				}

				if( !character )
				{
					return true;
				}

				if( !D.selfCharacter )
				{
					return false;
				}

				return D.selfCharacter.huntingStats.CanReceiveReward( character.templateId );
			}
		}
	}
}
