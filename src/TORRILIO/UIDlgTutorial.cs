/*
 * Tutorial overlay that highlights parts of the UI, types out a localized description and waits
 * for the player to press the highlighted part. SetupInputObject copies a target outside
 * inputObjectParent, strips components from the copy and may add a Button whose click sets
 * clickedInput for WaitForInput. MoveInputObject instead reparents the real object under
 * canvasNoInput and makes it flicker. ClearObjects, run on close, destroys the listed objects and
 * returns moved ones to their recorded parents. UI3DRenderer renders a spawned actor to a texture
 * and fits its camera to the actor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.UI;
using NorneFen.Util;
using System;

namespace TORRILIO
{
	public class UIDlgTutorial : DlgCommon
	{
		/// <summary>
		/// Set before base.Awake, so code reached from the base Awake already sees this dialog;
		/// only the same dialog clears it on destroy.
		/// </summary>
		public static UIDlgTutorial instance{ get; private set;}

		public Canvas canvas;
		public Transform inputObjectParent;
		public Transform canvasNoInput;
		public Layout layout;

		public Text textDescription;
		public Button buttonNext;
		public Text textButton;

		public Image imageBackground;
		public GameObject dialog;
		public Transform arrow;

		private string mSpeaker;
		[DataObservableAttribute]
		public string speaker
		{
			get{return mSpeaker;}
			set{ this.CheckUpdateData("speaker", ref mSpeaker, value); }
		}

		/// <summary>
		/// An empty localized text hides the Next button and keeps the old label; any other text
		/// shows the button with that label.
		/// </summary>
		public string buttonText
		{
			get{return textButton ? textButton.text : string.Empty;}
			set
			{
				if(!textButton) return;

				var text = LocalizationManager.instance.Get(value);
				if(string.IsNullOrEmpty(text))
				{
					showNextButton = false;
				}
				else
				{
					showNextButton = true;
					textButton.text = text;
				}
			}
		}

		/// <summary>
		/// The arrow always takes the opposite state of the Next button, but only when the button's
		/// state actually changes.
		/// </summary>
		public bool showNextButton
		{
			get{return buttonNext && buttonNext.gameObject.activeSelf;}
			set
			{
				if(buttonNext && buttonNext.gameObject.activeSelf != value)
				{
					buttonNext.gameObject.SetActive(value);
					if(arrow)
						arrow.gameObject.SetActive(!value);
				}
			}
		}

		public bool showDialog
		{
			get{return dialog && dialog.activeSelf;}
			set
			{
				if(dialog && dialog.activeSelf != value)
				{
					dialog.SetActive(value);
				}
			}
		}

		/// <summary>
		/// Off leaves alpha at 0.01 rather than 0; the getter counts the background as shown only
		/// at backgroundAlpha or above, 0.7 by default.
		/// </summary>
		public bool showBackground
		{
			get{return imageBackground && imageBackground.color.a >= backgroundAlpha;}
			set
			{
				if(!imageBackground)
					return;
				var color = imageBackground.color;
				color.a = value ? this.backgroundAlpha : 0.01f;
				imageBackground.color = color;
			}
		}

		public string layoutName
		{
			get{return layout ? layout.currentLayoutName : string.Empty;}
			// Skips reapplying when the name already matches.
			set{ if(!layout || layout.currentLayoutName == value) return; layout.ApplyaLayout(value);}
		}

		private string mDescription;
		private Coroutine mDescriptionCoroutine;
		/// <summary>
		/// With textDescription assigned, the getter returns the displayed, possibly partial text
		/// rather than the full localized string; setting restarts the typing.
		/// </summary>
		public string description
		{
			get{ return textDescription ? textDescription.text : mDescription;}
			set
			{ 
				mDescription = LocalizationManager.instance.Get(value);
				PlayDescription();
			}
		}

		public Camera camera;
		public float flickerScale = 5.0f;
		/// <summary>
		/// Unscaled seconds between revealed characters; 0.05 gives roughly 20 characters per
		/// second, and each character waits at least one frame.
		/// </summary>
		public float descriptionTime = 0.05f;
		public float backgroundAlpha = 0.7f;

		public bool clickedInput{ get; set; }
		/// <summary>
		/// Filled by SetupInputObject; ClearObjects destroys each entry's top ancestor under
		/// inputObjectParent.
		/// </summary>
		private List<GameObject> mInputObjects = new List<GameObject>();
		public List<GameObject> inputObjects
		{ 
			get{return mInputObjects;}
		}
		public bool hasInputObject{ get; private set; }

		/// <summary>
		/// Captures the parent at creation time so ClearObjects can put the object back.
		/// </summary>
		public struct MovedObject
		{
			public GameObject gameObject;
			public Transform originParent;
			public MovedObject(GameObject gameObject)
			{
				this.gameObject = gameObject;
				this.originParent = gameObject.transform.parent;
			}
		}
		public List<MovedObject> movedObjects = new List<MovedObject>();

		public bool isFading{ get; private set; }

		protected override void Awake()
		{
			instance = this;

			base.Awake();

			// ShowArrow needs this camera to place the arrow.
			if(!camera)
				camera = GetComponent<Camera>();

			showNextButton = false;
			if(arrow)
				arrow.gameObject.SetActive(false);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if(instance == this)
				instance = null;
		}

		/// <summary>
		/// Restarts typing of the current description from its first character whenever the dialog
		/// is enabled.
		/// </summary>
		protected virtual void OnEnable()
		{
			PlayDescription();
		}

		protected virtual void Update()
		{
			Shader.SetGlobalFloat("_Flicker", Mathf.Sin(Time.unscaledTime * this.flickerScale));
		}

		protected override void OnCloseDialog()
		{
			base.OnCloseDialog();
			ClearObjects();
		}

		void PlayDescription()
		{
			// Stopping the running typist first keeps two coroutines from writing textDescription
			// at once.
			if(mDescriptionCoroutine != null)
				StopCoroutine(mDescriptionCoroutine);

			mDescriptionCoroutine = StartCoroutine(ProcessDescription());
		}

		/// <summary>
		/// Reveals mDescription one visible character per step; tags are copied whole without
		/// waiting, and a closer for the last opened tag is appended so the partial string stays
		/// well formed. For "&lt;b&gt;Hi&lt;/b&gt;", tag b is read, then "&lt;b&gt;H&lt;/b&gt;" and
		/// "&lt;b&gt;Hi&lt;/b&gt;" are shown; reading "&lt;/b&gt;" clears the tag. Only the most
		/// recent opening tag is tracked.
		/// </summary>
		protected IEnumerator ProcessDescription()
		{
			if(string.IsNullOrEmpty(mDescription))
			{
				textDescription.text = string.Empty;
				yield break;
			}
			// Holds the last opened tag name across characters until a closing tag resets it.
			string tag = string.Empty;
			for(int index = 0; index < mDescription.Length; ++index)
			{
				if(mDescription[index] == '<')
				{
					bool tagStart = true;
					bool closeTag = mDescription[index+1] == '/';
					tag = string.Empty;
					for(index = index+1; index < mDescription.Length; ++index)
					{
						if(tagStart)
						{
							// Only the tag name up to '=', a space or '>' is kept, so "<color=red>"
							// is closed as "</color>".
							if(mDescription[index] == '=' || mDescription[index] == ' ' || mDescription[index] == '>')
							{
								tagStart = false;
							}
							else
							{
								tag += mDescription[index];
							}
						}
						if(mDescription[index] == '>')
							break;
					}
					// A closing tag clears the tracked name, so later characters get no appended
					// closer.
					if(closeTag)
						tag = string.Empty;
				}
				else
				{
					textDescription.text = mDescription.Substring(0, index + 1);
					if(!string.IsNullOrEmpty(tag))
						textDescription.text += string.Format("</{0}>", tag);

					// Unscaled time is used, so typing continues while timeScale is zero.
					float elapsedTime = 0.0f;
					while(elapsedTime < descriptionTime)
					{
						yield return null;
						elapsedTime += Time.unscaledDeltaTime;

						// TutorialManager.ProcessQuit is yielded every frame; if
						// AppManager.IsPlaying is then false, typing stops partway.
						yield return TutorialManager.instance.ProcessQuit("ProcessDescription");
						if(!AppManager.IsPlaying)
						{
							yield break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reparents the real tagged objects instead of copying them, and returns mInputObjects,
		/// which this method does not change.
		/// </summary>
		public List<GameObject> MoveInputObjects(string tag)
		{
			if(!string.IsNullOrEmpty(tag))
			{
				var gameObjects = GameObject.FindGameObjectsWithTag(tag);
				for(int index = 0; index < gameObjects.Length; ++index)
				{
					MoveInputObject(gameObjects[index]);
				}
			}
			return mInputObjects;
		}

		/// <summary>
		/// The parent is recorded before the move, so ClearObjects restores the original parent.
		/// </summary>
		public void MoveInputObject(GameObject input)
		{
			movedObjects.Add(new MovedObject(input));
			MakeFlicker(input, true);
			input.transform.SetParent(canvasNoInput);
		}

		public List<GameObject> SetupInputObjects(string tag, bool resetHandler = true, bool addHandler = true)
		{
			if(!string.IsNullOrEmpty(tag))
			{
				var gameObjects = GameObject.FindGameObjectsWithTag(tag);
				for(int index = 0; index < gameObjects.Length; ++index)
				{
					SetupInputObject(gameObjects[index], resetHandler, addHandler);
				}
			}
			return mInputObjects;
		}

		/// <summary>
		/// Throws on a null or destroyed component; otherwise returns the same component type on
		/// the processed object, or null when setup failed.
		/// </summary>
		public T SetupInputObject<T>(T input, bool resetHandler = true, bool addHandler = true) where T: Component
		{
			if(!input)
				throw new Exception("UIDlgTutorial.SetupInputObject() exception : input is null !!!");

			var inputObject = SetupInputObject(input.gameObject, resetHandler, addHandler);
			return inputObject ? inputObject.GetComponent<T>() : null;
		}

		/// <summary>
		/// Scratch list filled by GetHierarchyUntil; the branch without resetHandler reads its
		/// first entry as the root of the original.
		/// </summary>
		List<Transform> mInputHierarchy = new List<Transform>();
		/// <summary>
		/// Objects already under inputObjectParent are processed in place; others are cloned into a
		/// rebuilt copy of their path, and the clone becomes the processed object. Group,
		/// CanvasGroup and Tweener components are then removed, and click handlers are removed too
		/// when resetHandler is set. With addHandler, the first Graphic becomes the click target
		/// and the arrow points at it; without it, every Graphic flickers.
		/// </summary>
		public GameObject SetupInputObject(GameObject input, bool resetHandler = true, bool addHandler = true)
		{   
			var copyInput = input.transform;
			if(!inputObjectParent.IsChild(input.transform))
			{
				// Two entries are removed next, so a path with no Canvas or with a single entry is
				// rejected.
				if(!input.transform.GetHierarchyUntil<Canvas>(mInputHierarchy) || mInputHierarchy.Count <= 1)
				{
					LogMon.LogError("UIDlgTutorial.SetupInputObject() error : input object has no canvas !!!", input);
					return null;
				}

				mInputHierarchy.RemoveAt(0);
				mInputHierarchy.RemoveAt(mInputHierarchy.Count-1);

				// CopyHierarchy rebuilds the trimmed path under canvas, input is instantiated from
				// that result, and SetParent moves the clone under inputObjectParent while keeping
				// its world position.
				copyInput = mInputHierarchy.CopyHierarchy(canvas.transform);
				copyInput = input.Instantiate(copyInput, true).transform;
				copyInput.SetParent(inputObjectParent);
			}

			// 모든 버튼 제거
			if(resetHandler)
			{
				// DestroyImmediate removes components within this call, so later searches on the
				// same object do not find them.
				var dialogButtons = copyInput.GetComponentsInChildren(typeof(DialogButton));
				for(int index = 0; index < dialogButtons.Length; ++index)
				{
					MonoBehaviour.DestroyImmediate(dialogButtons[index]);
				}

				// 모든 버튼 핸들러 제거
				dialogButtons = copyInput.GetComponentsInChildren(typeof(IPointerClickHandler));
				for(int index = 0; index < dialogButtons.Length; ++index)
				{
					MonoBehaviour.DestroyImmediate(dialogButtons[index]);
				}
			}
			else
			{
				// Without resetHandler, template and instance are copied from the original
				// UITemplateRefs to the copy's, matched by type and object name. Each original is
				// used once, so duplicates pair in search order.
				var originRoot = mInputHierarchy.Count > 0 ? mInputHierarchy[0] : input.transform;
				var originRefs = new List<UITemplateRef>(originRoot.GetComponentsInChildren<UITemplateRef>(true));
				var copyRefs = new List<UITemplateRef>(copyInput.GetComponentsInChildren<UITemplateRef>(true));
				for(int index = 0; index < copyRefs.Count; ++index)
				{
					var copyRef = copyRefs[index];
					for(int index2 = 0; index2 < originRefs.Count; ++index2)
					{
						var originRef = originRefs[index2];
						if(copyRef.GetType() != originRef.GetType())
							continue;
						if(copyRef.name != originRef.name)
							continue;

						copyRef.template = originRef.template;
						copyRef.instance = originRef.instance;
						originRefs.RemoveAt(index2);
						break;
					}
				}
			}

			// 모든 그룹 제거
			var groups = copyInput.GetComponentsInChildren<Group>(true);
			// Includes inactive children, so none of these components remain anywhere in the
			// processed object.
			for(int index = 0; index < groups.Length; ++index)
			{
				MonoBehaviour.DestroyImmediate(groups[index]);
			}

			// 캔버스 그룹 제거
			var canvasGroups = copyInput.GetComponentsInChildren<CanvasGroup>(true);
			for(int index = 0; index < canvasGroups.Length; ++index)
			{
				MonoBehaviour.DestroyImmediate(canvasGroups[index]);
			}

			// 모든 트윈 제거
			var tweeners = copyInput.GetComponentsInChildren<Tweener>(true);
			for(int index = 0; index < tweeners.Length; ++index)
			{
				MonoBehaviour.DestroyImmediate(tweeners[index]);
			}

			var graphics = copyInput.GetComponentsInChildren<Graphic>(true);
			for(int index = 0; index < graphics.Length; ++index)
			{
				// Without a handler every Graphic gets the flicker material; with one, only the
				// first Graphic changes, becoming the raycast target and the arrow's anchor.
				if(!addHandler)
				{
					graphics[index].material = TutorialManager.instance.flickerMaterial;
				}

				// 핸들러 할당
				if(addHandler && index == 0)
				{
					graphics[index].raycastTarget = true;
					var button = copyInput.GetComponent<Button>();
					if(!button)
					{
						button = copyInput.gameObject.AddComponent<Button>();
					}
					// OnClickInput only sets clickedInput, which WaitForInput polls.
					button.onClick.AddListener(OnClickInput);

					ShowArrow(graphics[index].rectTransform);
				}
			}

			mInputObjects.Add(copyInput.gameObject);
			// Objects without a handler are still listed, so ClearObjects removes them, but they
			// leave hasInputObject unchanged.
			if(addHandler)
			{
				hasInputObject = true;
			}
			return copyInput.gameObject;
		}

		/// <summary>
		/// Destroy is deferred to the end of the frame, and removing the top ancestor takes any
		/// copied path with it.
		/// </summary>
		public void ClearObjects()
		{
			for(int index = 0; index < mInputObjects.Count; ++index)
			{
				var parent = mInputObjects[index].transform;
				while(parent.parent != inputObjectParent)
					parent = parent.parent;

				Destroy(parent.gameObject);
			}
			mInputObjects.Clear();

			// 화살표 숨기기
			if(arrow)
			{
				arrow.gameObject.SetActive(false);
			}

			hasInputObject = false;

			// 이동 인풋오브젝트 복구
			for(int index = 0; index < movedObjects.Count; ++index)
			{
				// Moved objects destroyed in the meantime are skipped; the rest return to their
				// recorded parent with their Graphic materials cleared.
				if(!movedObjects[index].gameObject)
					continue;
				
				movedObjects[index].gameObject.transform.SetParent(movedObjects[index].originParent);
				MakeFlicker(movedObjects[index].gameObject, false);
			}
			movedObjects.Clear();
		}

		public void MakeFlicker(GameObject gameObject, bool flicker)
		{
			var graphics = gameObject.GetComponentsInChildren<Graphic>(true);
			for(int index = 0; index < graphics.Length; ++index)
			{
				graphics[index].material = flicker ? TutorialManager.instance.flickerMaterial : null;
			}
		}

		/// <summary>
		/// Centres the arrow on the target, then shifts it half the target's size toward the screen
		/// middle and rotates it, based on the target's viewport position. Example: at viewport y
		/// 0.2 the target is in the bottom band, so the arrow moves up half the rect height and
		/// rotates to -90. The vertical bands are checked first; a centred target uses the layout,
		/// giving up for "Bottom" and down otherwise.
		/// </summary>
		public void ShowArrow(RectTransform rectTransform)
		{
			if(!arrow)
				return;

			arrow.gameObject.SetActive(true);
			arrow.position = rectTransform.TransformPoint(rectTransform.rect.center);

			//도움말이 UI상의 승을 경우
			Vector3 viewPos = camera.WorldToViewportPoint(arrow.position);
			if(viewPos.y <= 0.3f)
			{
				arrow.localPosition += Vector3.up * (rectTransform.rect.size.y / 2.0f);
				arrow.localRotation = Quaternion.Euler(0, 0, -90.0f);
			}
			//도움말이 UI하의 경우
			else if(viewPos.y >= 0.7f)
			{
				arrow.localPosition += Vector3.down * (rectTransform.rect.size.y / 2.0f);
				arrow.localRotation = Quaternion.Euler(0, 0, 90.0f);
			}
			//도움말이 UI우의 경우
			else if(viewPos.x <= 0.3f)
			{
				arrow.localPosition += Vector3.right * (rectTransform.rect.size.x / 2.0f);
				arrow.localRotation = Quaternion.Euler(0, 0, 180);
			}
			else if(viewPos.x >= 0.7f)
			{
				arrow.localPosition += Vector3.left * (rectTransform.rect.size.x / 2.0f);
				arrow.localRotation = Quaternion.Euler(0, 0, 0);
			}
			else
			{
				if(layoutName == "Bottom")
				{
					arrow.localPosition += Vector3.up * (rectTransform.rect.size.y / 2.0f);
					arrow.localRotation = Quaternion.Euler(0, 0, -90.0f);
				}
				else
				{
					arrow.localPosition += Vector3.down * (rectTransform.rect.size.y / 2.0f);
					arrow.localRotation = Quaternion.Euler(0, 0, 90.0f);
				}
			}
			// Moving the arrow to the last sibling draws it over its siblings.
			arrow.SetAsLastSibling();
		}

		public void OnClickInput()
		{
			clickedInput = true;
		}

		/// <summary>
		/// Clears any earlier click first, so only a click after the call ends the wait, then
		/// clears it again for the next wait.
		/// </summary>
		public IEnumerator WaitForInput()
		{
			clickedInput = false;
			while(!clickedInput)
			{
				yield return null;
			}
			clickedInput = false;
		}

		public void FadeBackColor(bool fadeIn, float duration)
		{
			StartCoroutine(ProcessFadeBackground(fadeIn, duration));
		}

		/// <summary>
		/// Lerps the background alpha between 0 and backgroundAlpha over duration unscaled seconds,
		/// then sets the end value. Example: fading in over 1 s with 0.7 gives 0.35 at 0.5 s. A
		/// zero duration skips the loop and applies the end value at once.
		/// </summary>
		IEnumerator ProcessFadeBackground(bool fadeIn, float duration)
		{
			isFading = true;
			float elapsed = 0.0f;
			var backColor = imageBackground.color;
			while(elapsed < duration)
			{
				if(fadeIn)
				{
					backColor.a = Mathf.Lerp(0.0f, this.backgroundAlpha, elapsed / duration);
				}
				else
				{
					backColor.a = Mathf.Lerp(this.backgroundAlpha, 0.0f, elapsed / duration);
				}
				imageBackground.color = backColor;

				yield return null;
				elapsed += Time.unscaledDeltaTime;

				yield return TutorialManager.instance.ProcessQuit("ProcessFadeBackground");
				if(!AppManager.IsPlaying)
				{
					yield break;
				}
			}

			backColor.a = fadeIn ? this.backgroundAlpha : 0.0f;
			imageBackground.color = backColor;
			isFading = false;
		}
	}

	/// <summary>
	/// Renders actors into a texture, either through the camera normally or, with useReplaceShader,
	/// by drawing it manually with each replacement shader every LateUpdate.
	/// </summary>
	public class UI3DRenderer : MonoBehaviour
	{
		[Serializable]
		public class ReplaceShader
		{
			public Shader shader;
			public string tag;
		}

		public Camera camera;
		[Preview]
		public RenderTexture renderTexture;
		[AdvancedList("")]
		public List<ReplaceShader> replaceShaderList = new List<ReplaceShader>();
		public bool useReplaceShader = true;

		public float distanceScale = 1.5f;

		List<Renderer> mRenderers = new List<Renderer>();

		protected virtual void Awake()
		{
			if(camera)
			{
				// In replacement mode the camera object is inactive, so it draws only through the
				// RenderWithShader calls below.
				camera.gameObject.SetActive(!useReplaceShader);

				if(!renderTexture && camera.targetTexture)
				{
					renderTexture = camera.targetTexture;
				}
			}
		}

		protected virtual void LateUpdate()
		{
			if(camera && useReplaceShader)
			{
				// Only the first pass clears to the background colour; each later pass draws over
				// the earlier ones in list order, and the flags end as Color.
				camera.clearFlags = CameraClearFlags.Color;
				for(int index = 0; index < replaceShaderList.Count; ++index)
				{
					camera.RenderWithShader(replaceShaderList[index].shader, replaceShaderList[index].tag);
					camera.clearFlags = CameraClearFlags.Nothing;
				}
				camera.clearFlags = CameraClearFlags.Color;
			}
		}

		/// <summary>
		/// Takes the larger of two distances, the one fitting radius in half the field of view and
		/// the one fitting half the height scaled by aspect, times distanceScale, then lifts the
		/// camera to mid-height. Example: fieldOfView 60 and radius 1 give 1/tan 30° ≈ 1.73; with
		/// height 2 and a square texture both are ≈ 1.73, so the distance is ≈ 2.6 at 1.5.
		/// camera.targetTexture must be set, since the aspect comes from its size.
		/// </summary>
		public void RefreshBounds(float radius, float height)
		{
			if(camera)
			{
				float halfRad = (camera.fieldOfView / 2.0f) * Mathf.Deg2Rad;
				camera.aspect = camera.targetTexture.width / (float)camera.targetTexture.height;

				float height1 = radius / (Mathf.Tan(halfRad));
				float height2 = (height / 2.0f) / (Mathf.Tan(halfRad)) * camera.aspect;
				float height3 = Mathf.Max(height2, height1) * distanceScale;

				camera.transform.localPosition = Vector3.back * height3 + Vector3.up * height / 2.0f;
			}
		}

		/// <summary>
		/// Loads the resource only when it is unloaded and is either outside asset bundles or in an
		/// already loaded bundle; with no prefab the result is null. The instance is placed at the
		/// parent's origin on the parent's layer, and each tag named in clearTags is set to empty
		/// on every non-null shared material.
		/// </summary>
		public NorneFen.GDK.ActorResBase SetupActor(NorneFen.GDK.ActorBase actor, Transform parent, params string[] clearTags)
		{
			NorneFen.GDK.ActorResBase result = null;
			// 에셋 번들에 없는 파일이면 로딩시도
			if(!actor.actorResRef.isLoaded)
			{
				if(!actor.actorResRef.isAssetBundle
					|| AssetBundleManager.instance.IsLoadedAssetBundle( actor.actorResRef.resourcePath )
				)
				{
					actor.actorResRef.LoadResource();
				}
			}

			if(actor.actorResRef.prefab)
			{
				result = ((object)actor.actorResRef.prefab as ActorRes).Instantiate<ActorRes>(parent, true);
				result.transform.localPosition= Vector3.zero;
				result.transform.SetLayer(parent.gameObject.layer);

				mRenderers.Clear();
				result.GetComponentsInChildren<Renderer>(true, mRenderers);
				for(int index = 0; index < mRenderers.Count; ++index)
				{
					for(int index2 = 0; index2 < mRenderers[index].sharedMaterials.Length; ++index2)
					{
						if(!mRenderers[index].sharedMaterials[index2])
							continue;

						for(int index3 = 0; index3 < clearTags.Length; ++index3)
						{
							mRenderers[index].sharedMaterials[index2].SetOverrideTag(clearTags[index3], string.Empty);
						}
					}
				}
				mRenderers.Clear();
			}

			if(result)
			{
				// The camera is refit to each newly spawned actor's scaled radius and height.
				RefreshBounds(result.scaledRadius, result.scaledHeight);
			}

			return result;
		}
	}
}
