/*
 * Static shortcuts to the local player's controller and everything reached from it, each getter
 * returning null as soon as a link in the chain of controller, character, actor and scene is
 * missing. The scene and game-logic managers and the main camera's tweener are looked up lazily
 * and cached. Setting selfController to a new value refreshes the data proxy, fires
 * onChangeSelfController, then lets the previous and the new controller update their self-player
 * state.
 */
using NorneFen;
using NorneFen.GDK;
using NorneFen.Mail;
using UnityEngine;

namespace TORRILIO
{
	public class D
	{
		#region Variables

		public static EventDelegates0
			onChangeSelfController = new EventDelegates0();

		static SceneManager
			mSceneManager;

		static GameLogic
			mGameLogic = null;

		static PlayerController
			mSelfController;

		static NorneFen.Tweener
			mCameraPunchTweener;

		#endregion

		#region Properties

		public static SceneManager sceneManager
		{
			get
			{
				// Refilled from the singleton whenever the cache tests false, so the lookup
				// repeats until an instance exists.
				if (!mSceneManager)
				{
					mSceneManager = SceneManager.instance;
				}

				return mSceneManager;
			}
		}

		public static GameLogic gameLogic
		{
			get
			{
				if (!mGameLogic)
				{
					mGameLogic = GameLogic.instance;
				}

				return mGameLogic;
			}
		}

		public static Scene currentScene
		{
			get
			{
				if (!selfCharacter)
				{
					return null;
				}

				return selfScene;
			}
		}

		public static PlayerController selfController
		{
			get
			{
				return mSelfController;
			}

			set
			{
				if (mSelfController == value)
				{
					return;
				}

				// Kept so the old controller can refresh itself after the switch, once listeners
				// have seen the new one.
				PlayerController prevController = mSelfController;
				mSelfController = value;
				DataProxy.instance.UpdateData();
				onChangeSelfController.Invoke();

				if (!!prevController)
				{
					prevController.UpdateSelfPlayer();
				}

				if (!!mSelfController)
				{
					mSelfController.UpdateSelfPlayer();
				}
			}
		}

		public static LoginUser selfLoginUser
		{
			get
			{
				if (!selfPlayer)
				{
					return null;
				}

				return selfPlayer.loginUser;
			}
		}

		public static Character selfCharacter
		{
			get
			{
				if (!mSelfController)
				{
					return null;
				}

				return mSelfController.character;
			}
		}

		public static Player selfPlayer
		{
			get
			{
				if (!selfController)
				{
					return null;
				}

				return selfController.player;
			}
		}

		public static Actor selfActor
		{
			get
			{
				if (!selfCharacter)
				{
					return null;
				}

				return selfCharacter.actor;
			}
		}

		public static Scene selfScene
		{
			get
			{
				if (!selfActor)
				{
					return null;
				}

				return selfActor.scene;
			}
		}

		public static SceneRes selfSceneRes
		{
			get
			{
				if (!selfActor)
				{
					return null;
				}

				return selfActor.sceneRes;
			}
		}

		public static MailBox selfMailBox
		{
			get
			{
				return MailManager.instance.GetMailBox(selfCharacter, false);
			}
		}

		public static NorneFen.Tweener
			cameraPunchTweener
		{
			get
			{
				if (!mCameraPunchTweener)
				{
					// With no main camera the cache stays empty and is retried on the next access.
					if (!!UnityEngine.Camera.main)
					{
						mCameraPunchTweener = UnityEngine.Camera.main.GetComponent<NorneFen.Tweener>();
					}
				}

				return mCameraPunchTweener;
			}
		}

		#endregion
	}
}
