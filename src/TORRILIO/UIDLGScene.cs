/*
 * A three-step scene picker that moves from group list to floor list to a chosen scene, tracked by
 * mode and scene. Start clones a hidden template into one entry per available group. Clicking an
 * entry calls SelectGroup, which picks a scene of that group, switches to floor selection and
 * hands the group to uiSelectedSceneGroup. Clicking a scene there calls SelectScene. The
 * parameterless click methods step back one level. Subclasses react through OnChangeScene and
 * OnChangeMode, which run only when CheckUpdateData reports a change.
 */
using NorneFen;
using NorneFen.Util;
using NorneFen.UI;
using UnityEngine.UI;
using System.Collections.Generic;

namespace TORRILIO
{
	public class UIDlgScene: DlgCommon
	{
		public enum Mode
		{
			SelectGroup,
			SelectFloor,
			Scene,
		}

		[DataObservable]
		public Mode mode
        {
			get
			{
				return mMode;
			}

			set
			{
				if (this.CheckUpdateData("mode", ref this.mMode, value))
				{
					OnChangeMode();
				}
			}
        }

		[DataObservable]
		public Scene scene
		{
			get
			{
				return mScene;
			}

			set
			{
				if (this.CheckUpdateData("scene", ref this.mScene, value))
				{
					OnChangeScene();
				}
			}
		}

		public UISceneGroup uiSceneGroupTemplate;
		public UISceneGroup uiSelectedSceneGroup;
		public List<SceneGroup> availableGroups = new List<SceneGroup>();

		private Mode mMode;
		private Scene mScene;

		protected List<UISceneGroup> mUiSceneGroups = new List<UISceneGroup>();

		public void SelectGroup(SceneGroup sceneGroup)
		{
			// The scene is set before the mode, so OnChangeScene runs before OnChangeMode. Without
			// a SceneManager instance the scene is cleared.
			this.scene = SceneManager.instance ? SceneManager.instance.FindScene(sceneGroup, -1) : null;
			this.mode = Mode.SelectFloor;

			if (this.uiSelectedSceneGroup)
			{
				this.uiSelectedSceneGroup.sceneGroup = sceneGroup;
			}
		}

		public void SelectScene(Scene scene)
		{
			this.scene = scene;
			this.mode = Mode.Scene;            
		}

		protected override void Awake()
		{
			base.Awake();

			if (this.uiSceneGroupTemplate)
			{
				// The template serves only as the source for clones and is hidden so it does not
				// show as a group entry itself.
				this.uiSceneGroupTemplate.gameObject.SetActive(false);
			}

			if(this.uiSelectedSceneGroup)
			{
				this.uiSelectedSceneGroup.onClickScene.Add(this.OnClickScene);
			}
		}

		protected override void Start()
		{
			base.Start();

			if (this.uiSceneGroupTemplate)
			{
				foreach (SceneGroup sceneGroup in this.availableGroups)
				{
					UISceneGroup uiSceneGroup = Generic.Instantiate(this.uiSceneGroupTemplate);
					uiSceneGroup.sceneGroup = sceneGroup;
					uiSceneGroup.onClick.Add(this.OnClickSceneGroup);
					uiSceneGroup.gameObject.SetActive(true);

					this.mUiSceneGroups.Add(uiSceneGroup);
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();         

			// Handlers added in Start and Awake are removed here so the entries and the
			// selected-group view no longer call back into this dialog.
			foreach (UISceneGroup uiSceneGroup in this.mUiSceneGroups)
			{
				if (uiSceneGroup)
				{
					uiSceneGroup.onClick.Remove(this.OnClickSceneGroup);
				}
			}
			this.mUiSceneGroups.Clear();

			if (this.uiSelectedSceneGroup)
			{
				this.uiSelectedSceneGroup.onClickScene.Remove(this.OnClickScene);
			}
		}

		protected virtual void OnChangeScene()
		{
		}

		protected virtual void OnChangeMode()
		{
		}

		protected virtual void OnClickSceneGroup(UISceneGroup uiSceneGroup)
		{
			this.SelectGroup(uiSceneGroup.sceneGroup);
		}

		protected virtual void OnClickScene(UIScene uiScene)
		{
			this.SelectScene(uiScene.scene);
		}

		/// <summary>
		/// Goes back to the group list and clears the current scene.
		/// </summary>
		public void OnClickSceneGroup()
		{
			this.scene = null;
			this.mode = Mode.SelectGroup;
		}

		public void OnClickScene()
		{
			// Goes back from a chosen scene to its group's floor list, and does nothing when no
			// scene is set.
			if(this.scene)
				this.SelectGroup(this.scene.sceneGroup);
		}
	}
}
