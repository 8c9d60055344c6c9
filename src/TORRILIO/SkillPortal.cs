/*
 * Implements a portal skill with no factor data that only player owners can use. During a teleport
 * with casting time remaining, it skips the rest of the cast and makes the actor untargettable. It
 * reports AlreadyTeleporting if no casting time remains, and otherwise asks the player controller
 * to use a portal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;

namespace TORRILIO {
	public class SkillPortal : Skill {
		public override SkillValueContainer skillFactorContainer {
			get { return null; }
		}

		public override SkillValueContainer GetSkillFactor(int level) {
			return null;
		}
		
		protected override IEnumerator _ProcessUseSkill(Result result, bool playCoolTime) {
			var owner = this.owner;
			if(owner == null || !owner.isPlayer) {
				result.error = "InvalidOwner";
				yield break;
			}

			if(owner.actor.currentActionType == ActionType.Teleport) {
				var actionInstance = owner.actor.currentAction as ActionInstanceTeleport;
				if(actionInstance != null && actionInstance.castingTime != 0.0f) {
					actionInstance.castingTime = 0.0f;
					owner.actor.unTargettable = true;

					result.error = null;
				} else
					result.error = "AlreadyTeleporting";
				yield break;
			}

			var playerController = owner.playerController;
			playerController.UsePortal();

			result.error = null;
		}
	}
}
