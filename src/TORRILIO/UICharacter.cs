/*
 * Extends the base character widget with PK difficulty and grade icons, picked from sprite lists
 * by clamped index. When the character changes it refreshes the icons and publishes the derived
 * npc and playerController values, which have no setters of their own.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
	public class UICharacter : NorneFen.GDK.UICharacter
	{
		public List<Sprite> difficultySprites = new List<Sprite>();
		public List<Sprite> gradeSprites = new List<Sprite>();
		public Image difficultyImage;
		public Image gradeImage;
		public Tweener tweener;

		[DataObservable]
		public new Character character
		{
			get
			{
				return base.character as Character;
			}

			set
			{
				base.character = value;
			}
		}

		[DataObservable]
		public NPC npc
		{
			get
			{
				return base.character as NPC;
			}
		}

		[DataObservable]
		public PlayerController playerController
		{
			get
			{
				return character ? character.playerController : null;
			}
		}

		protected override void OnChangeCharacter ()
		{
			base.OnChangeCharacter ();
			RefreshCharacter();
			// These properties are computed from the character, so their observers are notified
			// here by hand.
			this.UpdateData("npc", npc);
			this.UpdateData("playerController", playerController);
		}

		public void RefreshCharacter()
		{
			if( character )
			{
				// Indexes are clamped to each list: grade 7 with 5 sprites shows the last sprite,
				// and a negative grade shows the first. Each list needs at least one sprite once
				// its image is assigned.
				int pkDiit = Mathf.Clamp((int)character.pkDifficulty, 0, difficultySprites.Count - 1);
				int pkGrit = Mathf.Clamp(character.pkGrade, 0, gradeSprites.Count - 1);

				if( difficultyImage )
				{
					difficultyImage.enabled = true;
					difficultyImage.sprite = difficultySprites[pkDiit];
				}

				if( gradeImage )
				{
					gradeImage.enabled = true;
					gradeImage.sprite = gradeSprites[pkGrit];
				}
			}
			else
			{
				// With no character both icons are hidden instead of keeping the previous sprites.
				if( difficultyImage )
				{
					difficultyImage.enabled = false;
				}

				if( gradeImage )
				{
					gradeImage.enabled = false;
				}
			}
		}
	}
}
