using System;
using System.Collections;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// The game's actor: a GDK actor driven by ActionType, whose parts are seen through their game
	/// types (Character, Item, Structure, Scene, ActorRes, ActorUI). It adds the actor's kind, the
	/// untargettable flag, the damage hooks, debug messages over its head, and the hooks through
	/// which an equipped item follows its character's actions.
	/// </summary>
	public class Actor : ActorEnum<ActionType>
	{
		#region Fields

		/// <summary>
		/// Set by the controller or item that owns the actor (player, monster, pet, item).
		/// </summary>
		public ActorType actorType = ActorType.None;

		/// <summary>
		/// An untargettable actor is never attacked or chosen as a target; it is cleared when the
		/// actor goes back to the cache.
		/// </summary>
		[NonSerialized]
		public bool unTargettable = false;

		/// <summary>
		/// Lets a test setup use the actor without a scene.
		/// </summary>
		public bool testMode = false;

		#endregion

		#region Parts

		new public Character character
		{
			get { return base.character as Character; }
			set { base.character = value; }
		}

		new public Item item
		{
			get { return base.item as Item; }
			set { base.item = value; }
		}

		new public Structure structure
		{
			get { return base.structure as Structure; }
			set { base.structure = value; }
		}

		[DataObservable]
		new public Scene scene
		{
			get { return base.scene as Scene; }
			set { base.scene = value; }
		}

		new public SceneRes sceneRes { get { return base.sceneRes as SceneRes; } }

		new public ActorRes actorRes { get { return base.actorRes as ActorRes; } }

		new public ActorUI uiObject { get { return base.uiObject as ActorUI; } }

		/// <summary>
		/// A root actor with a path mover hangs under it, so the mover's transform is the root that
		/// moves and changes scenes.
		/// </summary>
		public override Transform rootTransform { get { return root == this && pathMover ? pathMover.transform : base.rootTransform; } }

		/// <summary>
		/// An item actor lying on the ground: falling from its dropper or waiting to be picked up.
		/// </summary>
		public bool isDropped
		{
			get { return currentActionType == ActionType.Dropping || currentActionType == ActionType.Dropped; }
		}

		#endregion

		#region Cache

		protected override void OnReturnToCache()
		{
			base.OnReturnToCache();

			unTargettable = false;
		}

		#endregion

		#region UI

		/// <summary>
		/// Shows a message over the actor for duration seconds (0 for the popup's own time); an
		/// actor without its UI shows nothing.
		/// </summary>
		public void PlayGameMessage(string message, float duration = 0f)
		{
			if (uiObject)
				uiObject.PlayGameMessage(message, duration);
		}

		public void RefreshUI()
		{
			if (uiObject)
				uiObject.RefreshUI();
		}

		#endregion

		#region Damage

		/// <summary>
		/// This actor dealt a critical hit to target.
		/// </summary>
		public virtual void OnCriticalDamage(Actor target, float damage)
		{
		}

		/// <summary>
		/// This actor dealt a normal hit (or a miss) to target.
		/// </summary>
		public virtual void OnNormalDamage(Actor target, float damage)
		{
		}

		/// <summary>
		/// This actor took a critical hit; source is null for damage without an attacker.
		/// </summary>
		public virtual void OnCriticalDamaged(Actor source, float damage)
		{
		}

		/// <summary>
		/// This actor took a normal hit (or a miss); source is null for damage without an attacker.
		/// </summary>
		public virtual void OnNormalDamaged(Actor source, float damage)
		{
		}

		#endregion

		#region Movement

		/// <summary>
		/// Puts the actor at the position it is pushed to, through its path mover when it has one.
		/// </summary>
		public void PushTo(Vector3 pushTarget)
		{
			if (pathMover)
				pathMover.Warp(pushTarget);
			else
				position = pushTarget;
		}

		#endregion

		#region Dissolve

		/// <summary>
		/// After delay seconds the resource's meshes dissolve and its ash effect plays.
		/// </summary>
		public void Dissolve(float delay)
		{
			if (!gameObject.activeInHierarchy)
				return;

			StartCoroutine(ProcessDissolve(delay));
		}

		IEnumerator ProcessDissolve(float delay)
		{
			if (delay > 0f)
				yield return new WaitForSeconds(delay);

			var res = actorRes;
			if (!res)
				yield break;

			if (res.dissolve)
				res.dissolve.PlayAllChildren(false, typeof(MeshRenderer), typeof(SkinnedMeshRenderer));

			res.DissolveToAsh();
		}

		#endregion

		#region Action

		/// <summary>
		/// True while the skill is being cast or waits in the queue to be cast.
		/// </summary>
		public bool IsCastingSkill(Skill skill)
		{
			if (!skill)
				return false;

			if (IsSkillAction(currentAction, skill))
				return true;

			return FindQueuedAction(actionInstance => IsSkillAction(actionInstance, skill)) != null;
		}

		static bool IsSkillAction(ActionInstanceBase actionInstance, Skill skill)
		{
			if (actionInstance == null)
				return false;

			var action = actionInstance.action as Action;
			return action && action.actionType == ActionType.Skill && actionInstance.arg as Skill == skill;
		}

		/// <summary>
		/// Called on an equipped item's actor when its character starts an action.
		/// </summary>
		public void ExecuteCharacterAction(ActionInstanceBase actionInstance)
		{
			OnExecuteCharacterAction(actionInstance);
		}

		/// <summary>
		/// Called on an equipped item's actor when its character's action ends.
		/// </summary>
		public void EndCharacterAction(ActionInstanceBase actionInstance)
		{
			OnEndCharacterAction(actionInstance);
		}

		/// <summary>
		/// The item's own animation follows the character's action, where the item has one.
		/// </summary>
		protected virtual void OnExecuteCharacterAction(ActionInstanceBase actionInstance)
		{
			if (actionInstance == null || actionInstance.action == null || !actionInstance.action.animateOnExecute)
				return;

			if (actorRes && actorRes.actorAnimator)
				actorRes.actorAnimator.ExecuteAction(actionInstance);
		}

		protected virtual void OnEndCharacterAction(ActionInstanceBase actionInstance)
		{
		}

		#endregion
	}
}
