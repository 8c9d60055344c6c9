/*
 * Turns mouse input into movement and target selection for the local player's character. Each
 * frame Update bails out unless the character is the self player, in normal status, not PKing and
 * not under a modal dialog. A press records mClickTime; holding past clickRepeatDelay switches to
 * drag-moving, which re-issues MoveTo every frame; releasing calls StopMoving, which either ends
 * the drag or treats it as a click that picks a character or moves to the ground point.
 * mDragMoving and mClickTime are the state shared between Update and StopMoving, and StopMoving
 * always resets mClickTime to 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
    public class PKInfo
    {
        public PlayerController target;
        public bool attackFirst;
        public PKInfo(PlayerController target, bool attackFirst)
        {
            this.target = target;
            this.attackFirst = attackFirst;
        }
    }
	
	public class PlayerControllerInput : MonoBehaviour
    {
		public PlayerController playerController;
		public EffectSettings testEffect;

		private bool mDragMoving = false;

		private float mClickTime;
		public float clickRepeatDelay = 0.2f;

		private List<RaycastHit> mClickedHits = new List<RaycastHit>();

		public Actor actor
		{
			get
			{
				return playerController.actor;
			}
		}

		public Character character
		{
			get
			{
				return playerController.character;
			}
		}

		public AIInstance aiInstance
		{
			get
			{
				return playerController.aiInstance;
			}
		}

		public bool ignoreHoverUi
		{
			get;
			set;
		}

		protected virtual void Awake()
		{
			if( !playerController )
			{
				playerController = GetComponent<PlayerController>();
			}
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDestroy()
        {
		}

		public bool GetMousePosition( ref Vector3 position )
		{
			// In test mode a missing scene is allowed; otherwise no scene means no position.
			if( !playerController.actor.testMode && !actor.scene )
			{
				return false;
			}

			Map sceneMap = actor.scene ? actor.scene.sceneMap : null;
			MapMask mapMask = MapMask.instance;

			// Clicks that land inside the map mask's rectangle, as seen by the map camera, are not
			// turned into world positions.
			if( sceneMap && mapMask && 
				RectTransformUtility.RectangleContainsScreenPoint( mapMask.rectTransform, Input.mousePosition, sceneMap.mapCamera) )
			{
				return false;
			}

			position = GetMouseRayPosition();
			return true;
		}

		public Vector3 GetMouseRayPosition()
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			// Returns the first hit lying on the nav mesh, in whatever order RaycastAll reports
			// them, not necessarily the nearest; a sample distance of 0 requires the point to be
			// on the mesh itself.
			foreach( RaycastHit h in Physics.RaycastAll(ray) )
			{
				NavMeshHit ht;
				if( NavMesh.SamplePosition(h.point, out ht, 0, NavMesh.AllAreas) )
				{
					return h.point;
				}
			}

			// Fallback is a horizontal plane at the player's height; the Raycast result is
			// ignored, so a ray parallel to the plane yields its own origin.
			Plane p = new Plane(Vector3.up, new Vector3(0, transform.position.y, 0));
			float dist;
			p.Raycast(ray, out dist);
			return ray.GetPoint(dist);
		}

		public CharacterActor ClickCharacter()
		{
			if( !Camera.main )
			{
				return null;
			}

			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			// Layer mask int.MaxValue covers every layer except layer 31, within 50 units.
			RaycastHit[] hits = Physics.RaycastAll(ray, 50f, int.MaxValue);
			CharacterActor foundActor = null;
			float minDistance = float.MaxValue;
			if( hits.Length > 0 )
			{
				for( int i = 0; i < hits.Length; i++ ){
					RaycastHit hit = hits[i];
					if( ! hit.collider )
						continue;

					if( hit.collider.gameObject == this.gameObject )
						continue;

					// Only strictly nearer hits are considered, so the closest qualifying actor
					// wins.
					if( hit.distance >= minDistance )
						continue;

					PathMoverBase pathMover = hit.collider.GetComponent<PathMoverBase>();
					if( pathMover && pathMover.actor && pathMover.actor != playerController.actor)
					{
						foundActor = pathMover.actor as CharacterActor;
						minDistance = hit.distance;
					}
				}
			}

			// Visible characters' colliders are switched on just for this ray test and switched
			// off again, so after this pass every one of them is left disabled whatever its
			// earlier state; a nearer hit here overrides the physics pass.
			for( int i = 0; i < CharacterActor.visibleCharacters.Count; i++ )
			{
				var actor = CharacterActor.visibleCharacters[i];
				if( !actor.collider )
					continue;
				
				if( actor == playerController.actor )
					continue;

				actor.collider.enabled = true;
				RaycastHit h;
				if( ! actor.collider.Raycast(ray, out h, 50f)) 
				{
					actor.collider.enabled = false;
					continue;
				}

				actor.collider.enabled = false;

				if( h.distance < minDistance ) 
				{
					foundActor = actor;
					minDistance = h.distance;
				}
			}

			return foundActor;
		}

		private int CompareHitDist(RaycastHit h1, RaycastHit h2)
		{
			if( h1.distance > h2.distance )
			{
				return 1;
			}
			else if( h1.distance < h2.distance )
			{
				return -1;
			}
			return 0;
		}

		public System.Collections.IEnumerator ProcessMakeAggro(float range)
		{
			// Priority is distance times 100 truncated to int: an actor 2.5 units away gets 250.
			System.Func<CharacterActor, int> getPriority = delegate(CharacterActor actor){
				return (int)(Vector3.Distance(actor.position, playerController.actor.position) * 100);
			};

			List<CharController.FindActorResult> results = new List<CharController.FindActorResult>();

			// Results are only complete once the find coroutine finishes, so they are read after
			// this yield.
			yield return playerController.ProcessFindActor( range, getPriority, results );

			foreach( var i in results )
			{
				// Each found actor gains 100 aggro toward this character, and its pooled result is
				// disposed afterwards.
				i.actor.character.AddAggroPoint(character.actor, 100);
				i.Dispose();
			}
		}

		protected virtual void Update()
		{
			if( !playerController.isSelfPlayer || !playerController.character.pathMover)
				return;

			if( character.status != CharacterStatus.Normal )
			{
				if( character.showDebugString )
				{
					character.debugString = "Input Failed (" + character.status + ")";
				}

				return;
			}

			if( playerController.isPKing )
			{
				if( character.showDebugString )
				{
					character.debugString = "Input Failed (PKing)";
				}
				return;
			}

			if( !ignoreHoverUi && DialogManager.instance && DialogManager.instance.isModal )
			{
				if( character.showDebugString )
				{
					character.debugString = "Input Failed (Modal Dialog)";
				}
				return;
			}
			
			// Release and not-held frames both go through StopMoving; on idle frames it only
			// resets mClickTime.
			if( Input.GetMouseButtonUp( 0 ) )
			{
				StopMoving();
				return;
			}
			else if( !Input.GetMouseButton( 0 ) ) 
			{
				StopMoving();
				return;
			}

			bool ignoreClicking = !ignoreHoverUi && UIManager.isPointedUI;

			// Once dragging, movement continues every frame even while the pointer is over UI.
			if( mDragMoving )
			{
				playerController.StopAi();
				Vector3 position = Vector3.zero;
				if( GetMousePosition( ref position ) ) {
					playerController.MoveTo( position, null, true, true, true);
				}
			}
			else
			{
				if( ignoreClicking )
				{
					return;
				}

				if( playerController.isPlayingAuto )
				{
					playerController.ToggleAutoPlay();
				}

				// The press frame only records the time; movement waits for the hold delay or the
				// release.
				if( Input.GetMouseButtonDown( 0 ) )
				{
					playerController.CancleAttackClickedActor();
					mClickTime = Time.unscaledTime;
				}
				else if( Time.unscaledTime - mClickTime > clickRepeatDelay )
				{
					mDragMoving = true;
					playerController.StopAi();
					Vector3 position = Vector3.zero;

					if( GetMousePosition( ref position ) ) {
						playerController.MoveTo( position, null, true, true, true);
					}
				}
			}
		}

		private void StopMoving()
		{
			if( mDragMoving )
			{
				mDragMoving = false;
				actor.ClearActions();
			}
			else if( mClickTime != 0 )
			{
				playerController.clickedActor = ClickCharacter();

				if( !playerController.clickedActor )
				{
					Vector3 position = Vector3.zero;
					if( GetMousePosition(ref position) )
					{
						playerController.StopAi();
						// Ground clicks stop the AI first, like drag moves, but pass false for the
						// fourth MoveTo argument where dragging passes true.
						playerController.MoveTo( position, null, true, false, true );
					}
				}
			}

			mClickTime = 0;
		}
	}
}
