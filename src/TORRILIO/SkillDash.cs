/*
 * Gap-closing skill that moves the owner at dashSpeed to an attackable position next to the
 * target, then starts a normal attack on it. It is usable only when the target's distance falls
 * within dashRange beyond the owner's attack range, the target is visible, the owner can move, no
 * tutorial is playing, and the owner is not already attacking. During the dash it plays clones of
 * fxPrefabList in the actor's FX slots. These are tracked in mFxList so StopFx can end them on
 * completion, cancellation, stop, or return to cache.
 */
using NorneFen;
using NorneFen.FX;
using NorneFen.GDK;
using NorneFen.Network;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TORRILIO
{
	public class SkillDash : Skill
	{
		public List<SkillValueContainer>	skillFactors = new List<SkillValueContainer>();
		
		public SkillValueContainer	skillFactor = new SkillValueContainer();

		/// <summary>
		/// dashRange.x and dashRange.y are distances added to the owner's attack range to give the
		/// allowed band.
		/// </summary>
		public float				dashSpeed = 20.0f;
		public Vector2				dashRange = new Vector2(3.0f, 5.0f);
		public List<FXSet>			fxPrefabList = new List<FXSet>();

		IsVisibleResult				mVisibleResult = new IsVisibleResult();

		List<FXSet>					mFxList = new List<FXSet>();

		public override bool 		isUsable 
		{ 
			get 
			{ 
				return base.isUsable && this.owner.isMovable && !TutorialManager.instance.isPlayingTutorial;
			} 
		}
	

		public override float MP 
		{ 
			get 
			{ 
				var factor = this.skillFactor;
				return factor != null ? factor.MP * MPScale : base.MP;
			} 
		}

		protected override void OnReturnToCache()
		{
			base.OnReturnToCache();

			this.StopFx();
		}

		public override bool IsUsable(Actor targetActor)
		{
			if (this.owner.actor.currentActionType == ActionType.Attack)
			{
				return false;
			}

			if (!targetActor || !base.IsUsable(targetActor))
			{
				return false;
			}

			if (!this.owner.pathMover)
			{
				return false;
			}

			float distance = Math.DistanceXZ(this.owner.position, targetActor.position);
			float attackRange = this.owner.GetAttackableDistance(this.target);
			// With an attack range of 2 and dashRange (3, 5), distances from 5 to 7 pass, while
			// 4.9 or 7.1 are rejected.
			if ((distance < attackRange + this.dashRange.x) || (distance > attackRange + this.dashRange.y))
			{
				return false;
			}

			if (!this.owner.IsVisible(targetActor.position))
			{
				return false;
			}

			return true;
		}

		public override IEnumerator ProcessIsUsable(Actor targetActor, SkillIsUsableResult usableResult)
		{
			// Reset first so that a failing base check leaves the result false.
			usableResult.isUsable = false;
			yield return base.ProcessIsUsable(targetActor, usableResult);
			if (!usableResult.isUsable)
			{
				yield break;
			}

			usableResult.isUsable = this.IsUsable(targetActor);
		}

		void StopFx()
		{
			for (var i = 0; i < this.mFxList.Count; ++i)
			{
				if (this.mFxList[i])
				{
					this.mFxList[i].Stop(false);
				}
			}

			this.mFxList.Clear();
		}

		protected override IEnumerator _ProcessUseSkill(Result result, bool playCoolTime)
		{
			var factor = this.skillFactor;
			if (!this.owner || factor == null)
			{
				result.error = "InvalidSkill";
				yield break;
			}

			var targetActor = this.owner.controller.targetActor;
			if (!targetActor)
			{
				result.error = "NoTarget";
				yield break;
			}

			var mover = this.owner.pathMover;
			if (!mover)
			{
				result.error = "NoPathMover";
				yield break;
			}

			float distance = Math.DistanceXZ(this.owner.position, targetActor.position);
			float attackRange = this.owner.GetAttackableDistance(this.target);
			if (distance < attackRange)
			{
				result.error = "TooNear";
				yield break;
			}

			// Waits for the path mover's visibility check, which writes into the reused
			// mVisibleResult.
			yield return this.owner.pathMover.ProcessIsVisible(targetActor.position, 0.0f, this.mVisibleResult);
			if (!this.mVisibleResult.isVisible)
			{
				result.error = "Invisible";
				yield break;
			}

			// MP is charged only after every check has passed.
			this.owner.pointContainer.MP -= this.MP;

			var targetPosition = this.owner.GetAttackablePosition(targetActor);

			// Ends any effects left over from an earlier dash before cloning new ones.
			this.StopFx();

			if (this.owner.actor.actorRes && this.owner.actor.actorRes.fxSlots)
			{
				var slots = this.owner.actor.actorRes.fxSlots;
				for (int i = 0; i < this.fxPrefabList.Count; ++i)
				{
					this.mFxList.Add(this.fxPrefabList[i].PlayClone(slots));
				}
			}

			if (mover)
			{
				mover.Stop();
				mover.directionalMove = false;
				mover.MoveTo(targetPosition, this.dashSpeed);
			}

			if (targetActor.character)
			{
				targetActor.character.AddAggroPoint(owner.actor);
			}

			// Runs once per frame until the scene is gone, the owner can't move, or the target is
			// in attack range. Movement is re-issued only when the attackable position changes,
			// for example when the target moves.
			while (true)
			{
				if (this.onlyForAutoPlaying && this.owner.playerController && !this.owner.playerController.isPlayingAuto)
				{
					// Cancelling because auto-play stopped restores normal move speed and ends the
					// effects without attacking. The error is left null.
					result.error = null;
					mover.moveSpeed = this.owner.factorContainer.MoveSpeed;
					mover.Stop();
					this.StopFx();
					yield break;
				}

				yield return null;

				if (!this.owner.actor.sceneRes)
				{
					break;
				}

				if (!this.owner.isMovable)
				{
					break;
				}

				if (this.owner.IsInAttackableRange(targetActor))
				{
					break;
				}

				var newTargetPosition = this.owner.GetAttackablePosition(targetActor);
				if (mover)
				{
					if (newTargetPosition != targetPosition)
					{
						targetPosition = newTargetPosition;
						mover.directionalMove = false;
						mover.MoveTo(targetPosition, this.dashSpeed);
					}
				}
				else
				{
					Vector3 dir = targetActor.position - this.owner.position;
					var newPosition = this.owner.position + dir.normalized * Time.deltaTime * this.dashSpeed;
					// If a frame's step would reach or pass the target, the owner snaps to the
					// attackable position. An unwalkable step ends the dash.
					if (Vector3.Distance(newPosition, this.owner.position) >= dir.magnitude)
					{
						newPosition = targetPosition;
					} 

					if (!this.owner.actor.sceneRes.IsWalkable(newPosition))
					{
						break;
					}

					this.owner.position = newPosition;
				}
			}

			// Every break from the loop falls through to this attack.
			this.owner.controller.AttackActor(targetActor, true);

			result.error = null;
			// MoveTo ran at dashSpeed, so the normal speed is restored from the owner's MoveSpeed
			// factor.
			mover.moveSpeed = this.owner.factorContainer.MoveSpeed;
			mover.Stop();
			this.StopFx();
		}

		protected override IEnumerator _ProcessStopSkill(Result result, bool playCoolTime)
		{
			this.StopFx();
			yield break;
		}

		public override SkillValueContainer skillFactorContainer { get { return this.skillFactor; } }

		public override SkillValueContainer GetSkillFactor(int level)
		{
			if (this.skillFactors.Count == 0 || level < 0)
			{
				return null;
			}
			return this.skillFactors[Mathf.Clamp(level, 0, this.skillFactors.Count-1)];
		}
	}
}
