/*
 * Damage popup text that recolors each frame, after the base update, to magicalColor or
 * originColor while keeping the alpha the base set.
 */
using UnityEngine;
using UnityEngine.UI;
using NorneFen.UI;
using NorneFen;

namespace TORRILIO
{
	public class UIDamage : PopupMessage
	{
		public Color magicalColor = Color.blue;

		public bool isMagical{get;set;}
		protected override void Update()
		{
			base.Update();

			if(text)
			{
				var color = isMagical ? magicalColor : originColor;
				color.a = text.color.a;
				text.color = color;
			}
		}
	}
}
