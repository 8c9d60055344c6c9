/*
 * Sizes the sight-range child of the player's own map icon to the character's sight range in map
 * units, and hides it when the icon is not for a player controller.
 */
using UnityEngine;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
	public class MapIconSelf : MapIcon
	{
		[DataObservable]
		public Transform sightRange;

		protected override void OnSetup()
		{
			base.OnSetup();

			var playerController = mapObject as PlayerController;
			if(!playerController)
			{
				sightRange.gameObject.SetActive(false);
				return;
			}

			var mapScale = map.WorldToMapScale();
			sightRange.localPosition = Vector3.zero;
			// Dividing by the icon's own scale undoes the parent scaling. For example, SightRange
			// 10, map scale 2 and icon scale 4 give 10*2/4 = 5.
			sightRange.localScale = new Vector3((float)playerController.character.factorContainer.SightRange * mapScale.x / transform.localScale.x,
				(float)playerController.character.factorContainer.SightRange * mapScale.y / transform.localScale.y, 1.0f);
		}
	}
}
