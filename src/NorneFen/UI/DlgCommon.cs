using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI
{
	/// <summary>
	/// Dialog with a title, a text, a close button and a row of label buttons made from a hidden
	/// template; texts given to it are localization keys or plain text.
	/// </summary>
	public class DlgCommon : DialogBase
	{
		public Text textTitle;
		public Text textContent;
		/// <summary>
		/// Shown and hidden by showTitle; the title text's object when not set.
		/// </summary>
		public GameObject objectTitle;
		/// <summary>
		/// The close button, shown and hidden by showClose; a Button on it closes the dialog.
		/// </summary>
		public GameObject objectClose;
		/// <summary>
		/// Hidden in Awake; AddLabelButton clones it beside itself.
		/// </summary>
		public DialogButton buttonTemplate;
		/// <summary>
		/// Played in Start; OnEndOpenAnimation follows when it ends.
		/// </summary>
		public Tweener openTweener;

		private List<DialogButton> mButtons = new List<DialogButton>();
		private bool mDisableButtons;

		public string title
		{
			get { return textTitle ? textTitle.text : null; }
			set
			{
				if (textTitle)
					textTitle.text = LocalizationManager.instance.Get(value);
			}
		}

		public string text
		{
			get { return textContent ? textContent.text : null; }
			set
			{
				if (textContent)
					textContent.text = LocalizationManager.instance.Get(value);
			}
		}

		public bool showTitle
		{
			get { return objectTitle && objectTitle.activeSelf; }
			set
			{
				if (objectTitle)
					objectTitle.SetActive(value);
			}
		}

		public bool showClose
		{
			get { return objectClose && objectClose.activeSelf; }
			set
			{
				if (objectClose)
					objectClose.SetActive(value);
			}
		}

		/// <summary>
		/// While true the label buttons ignore clicks, the ones added later too.
		/// </summary>
		public bool disableButtons
		{
			get { return mDisableButtons; }
			set
			{
				mDisableButtons = value;
				for (int i = 0; i < mButtons.Count; i++)
				{
					if (mButtons[i] && mButtons[i].button)
						mButtons[i].button.interactable = !value;
				}
			}
		}

		#region UGUI Event Functions
		protected override void Awake()
		{
			base.Awake();

			if (!objectTitle && textTitle)
				objectTitle = textTitle.gameObject;

			if (buttonTemplate)
				buttonTemplate.gameObject.SetActive(false);

			if (objectClose)
			{
				Button button = objectClose.GetComponent<Button>();
				if (button)
					button.onClick.AddListener(CloseDialog);
			}
		}

		protected override void Start()
		{
			base.Start();

			if (openTweener)
			{
				openTweener.Play();
				StartCoroutine(ProcessOpenAnimation());
			}
			else
			{
				OnEndOpenAnimation();
			}
		}
		#endregion

		/// <summary>
		/// Adds a button labelled with the localized label. A click calls onClick with this dialog
		/// and the button's clickArg, then closes the dialog when isCancel is set.
		/// </summary>
		public DialogButton AddLabelButton(string label, bool isCancel = true, Action<DialogBase, object> onClick = null)
		{
			if (!buttonTemplate)
			{
				LogMon.LogError("DlgCommon.AddLabelButton() error : no buttonTemplate (" + name + ") !!!", this);
				return null;
			}

			DialogButton button = Instantiate(buttonTemplate, buttonTemplate.transform.parent);
			button.gameObject.SetActive(true);
			button.SetupButton(this, label, isCancel, onClick);
			if (button.button)
				button.button.interactable = !disableButtons;

			mButtons.Add(button);
			return button;
		}

		public void ClearButtons()
		{
			for (int i = 0; i < mButtons.Count; i++)
			{
				if (mButtons[i])
					Destroy(mButtons[i].gameObject);
			}
			mButtons.Clear();
		}

		/// <summary>
		/// Called once the open animation has played, or in Start when there is none.
		/// </summary>
		protected virtual void OnEndOpenAnimation()
		{
		}

		private IEnumerator ProcessOpenAnimation()
		{
			while (openTweener && openTweener.isPlaying)
				yield return null;

			OnEndOpenAnimation();
		}
	}
}
