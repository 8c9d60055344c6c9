/*
 * Manages character templates and instances. It adds debug capsule toggling and path mover
 * attachment, and runs a name-entry dialog as a coroutine. ProcessInputCharacterName opens a
 * DlgInput, wires its Cancel and OK buttons to the shared mWaitingInputName and mNewCharacterName
 * fields, and polls each frame until a name is accepted, the input is cancelled or the dialog
 * closes. An accepted name goes to a callback, which by default writes it to the character stored
 * in the dialog's userData and marks that character dirty. The dialog and these fields are shared,
 * so a run that starts while the counter is nonzero logs an error.
 */
using NorneFen.Network;
using NorneFen.UI;
using NorneFen.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.GDK
{
	[System.Serializable]
	public class CharaterDataSheet : TemplateDataSheet<Character> { }

	public class CharacterManager : TemplateAndInstanceManager<Character>, ITextureBakerBatchClient
	{
		#region 외부 유닛, 컴포넌트

		public	PathMoverBase	playerPathMover;
		public	PathMoverBase	otherPathMover;

		#endregion

		#region 데이타 시트 정보

		[DataSheet]
		public	CharaterDataSheet _dataSheet = new CharaterDataSheet();

		#endregion

		#region 캐릭터 이름 입력

		[DialogType]
		public string	dialogInputCharacterName;

		[Localization]
		public string characterNameDialogTitle;
		[Localization]
		public string characterNameDialogContent;
		[Localization]
		public string characterNameDialogCancel;
		[Localization]
		public string characterNameDialogOK = "Button/OK";
		/// <summary>
		/// The maximum is enforced per keystroke by ValidateCharacterName, the minimum at OK on the
		/// trimmed text.
		/// </summary>
		public int maxCharacterNameLength = 12;
		public int minCharacterNameLength = 5;

		private bool		mWaitingInputName = true;
		private string		mNewCharacterName = null;
		/// <summary>
		/// Number of name-entry runs in progress; each exit path of ProcessInputCharacterName
		/// decrements it.
		/// </summary>
		private int			mProcessingCharacterName = 0;

		#endregion

		#region 에디터 기능

		[EditorButton("ToggleDebugCapsule")]
		public bool			showDebugCapsule;
		[EditorButton("SetRadiusHeight")]
		public	bool	setRadiusHeight;
		public	DlgInput		dialogCharacterName { get; protected set; }

		/// <summary>
		/// True while the dialog exists and its close has not been requested.
		/// </summary>
		public	bool			waitingInputCharacterName { get { return dialogCharacterName && !dialogCharacterName.closeCalled; } }

		/// <summary>
		/// Applies the new flag to every current instance with an actor; later instances get it in
		/// OnCreateInstance.
		/// </summary>
		public void ToggleDebugCapsule()
		{
			showDebugCapsule = !showDebugCapsule;
			for (int i = 0; i < allInstances.Count; ++i)
			{
				var character = allInstances[i] as Character;
				if (character && character.actor)
					character.actor.ShowDebugCapsule(showDebugCapsule);
			}
		}

		#endregion

		#region 유틸리티

		public static CharacterManager instance
		{
			get
			{
				return TemplateAndInstanceManager<Character>.instance as CharacterManager;
			}
		}

		public override string templateType { get { return "Character"; } }
		public override bool editorDrawLocalized { get { return false; } }
		public override TemplateDataSheet<Character> dataSheet { get { return _dataSheet; } }

		public List<ITextureBakerClient> GetTextureBakerClients()
		{
			return templatePrefabs.ConvertAll<ITextureBakerClient>((x) => { return x; });
		}

		#endregion

		#region 초기화

		override protected void OnCreateInstance(Character inst)
		{
			base.OnCreateInstance(inst);

			if (showDebugCapsule && inst.actor)
				inst.actor.ShowDebugCapsule(true);
		}

		#endregion

		#region PathMover 관리

		public void	AttachPlayerPathMover(Character character)
		{
			if (character.actor)
				character.actor.AttachPathMover(playerPathMover);
		}

		public void AttachOtherPathMover(Character character)
		{
			if (character.actor)
				character.actor.AttachPathMover(otherPathMover);
		}

		#endregion

		#region 이름 입력 처리

		public void PlayChangeCharacterName(Character character, bool cancellable)
		{
			// Runs on the static instance, not necessarily on this object.
			instance.StartCoroutine(instance.ProcessChangeCharacterName(character, cancellable));
		}

		public IEnumerator ProcessChangeCharacterName(Character character, bool cancellable)
		{
			yield return ProcessInputCharacterName(character, cancellable, OnApplyCharacterName);
		}

		/// <summary>
		/// Ends at once when no dialog type is configured, and throws if the dialog cannot be
		/// opened.
		/// </summary>
		public virtual IEnumerator ProcessInputCharacterName(Character character, bool cancellable, Func<string, bool, IEnumerator> onInputName)
		{
			if (string.IsNullOrEmpty(dialogInputCharacterName))
				yield break;

			// for 문에 걸릴 경우, 오류를 출력한다.
			if (mProcessingCharacterName != 0)
			{
				LogMon.LogError("CharacterManager.ProcessInputCharacterName() error : processing count (" + mProcessingCharacterName + ") is not zero !!!");
			}
			mProcessingCharacterName++;

			while (true)
			{
				mWaitingInputName = true;
				mNewCharacterName = null;

				// 이름 입력 팝업을 띄워야 한다.
				if (!dialogCharacterName)
				{
					dialogCharacterName = DialogManager.instance.OpenDialog<DlgInput>(dialogInputCharacterName, null);

					if (!dialogCharacterName)
					{
						throw new Exception("CharacterManager.PlayChangeCharacterName() exception : input dialog (" + dialogInputCharacterName + ") is not valid !!!");
					}
					dialogCharacterName.showClose = cancellable;
					dialogCharacterName.title = characterNameDialogTitle;
					dialogCharacterName.text = characterNameDialogContent;
					dialogCharacterName.userData = character;
					dialogCharacterName.onValidateInput = ValidateCharacterName;

					# region 취소 버튼

					if (cancellable)
					{
						if (!string.IsNullOrEmpty(characterNameDialogCancel))
							dialogCharacterName.AddLabelButton(characterNameDialogCancel, true, (d, o) =>
							{
								mWaitingInputName = false;
							});
					}

					#endregion
					#region OK 버튼

					if (!string.IsNullOrEmpty(characterNameDialogOK))
						dialogCharacterName.AddLabelButton(characterNameDialogOK, false, (d, o) =>
						{
							// With a minimum of 5, "  Abc  " trims to "Abc" and is ignored, so the
							// dialog stays open.
							var trimText = dialogCharacterName.inputText.Trim();
							if (string.IsNullOrEmpty(trimText))
								return;

							if (trimText.Length < minCharacterNameLength)
								return;

							mNewCharacterName = trimText;
							mWaitingInputName = false;
						});

					#endregion
				}

				// Cleared on each pass, including after a non-cancellable dialog is reopened.
				dialogCharacterName.inputText = string.Empty;

				// 이름을 입력할 때까지 대기한다.
				while (mWaitingInputName)
				{
					yield return null;

					// A destroyed dialog ends the run when cancellable; otherwise the loop breaks
					// out and the outer loop opens a new dialog.
					if (!dialogCharacterName)
					{
						// Cancel 시 다음 버튼을 실행하지 않는다.
						if (cancellable)
						{
							mProcessingCharacterName--;
							yield break;
						}
						else
						{
							// Cancel 불가능의 경우에는 입력 창이 닫히면 다시 만든다.
							break;
						}
					}
				}

				// 입력된 경우에만 다음 단계를 수행한다.
				if (!string.IsNullOrEmpty(mNewCharacterName))
					break;

				// 입력하는 도중 취소된 경우
				if (cancellable)
				{
					if (dialogCharacterName && !dialogCharacterName.closeCalled)
						dialogCharacterName.CloseDialog();
					mProcessingCharacterName--;
					yield break;
				}
			}

			mProcessingCharacterName--;

			// The counter is already decremented before the callback runs.
			yield return onInputName( mNewCharacterName, cancellable );
		}

		protected virtual IEnumerator OnApplyCharacterName(string newName, bool cancellable)
		{
			// The character comes from the dialog's userData, so the dialog must still exist when
			// this runs.
			var character = dialogCharacterName.userData as Character;
			character.characterName = newName;
			character.MakeDirty(0f, false, Character.NETWORK_FLAG_NAME);

			// Cancel 가능 한 경우에만 창을 닫아 준다.
			if (dialogCharacterName && cancellable)
				dialogCharacterName.CloseDialog();
			yield break;
		}

		virtual protected char ValidateCharacterName(string name, int charIndex, char added)
		{
			// Returns '\0' in place of the added character once the text already has the maximum
			// length, e.g. 12 characters with the default limit.
			if (name.Length >= maxCharacterNameLength)
				return '\0';
			return added;
		}
		#endregion
		#region 인스턴스 획득 / 반환

		override protected void OnRemoveInstance(Character character)
		{
			// The path mover is detached before the base class handles removal.
			if (character && character.actor)
				character.actor.RemovePathMover();
			base.OnRemoveInstance(character);
		}
		#endregion

		public void SetRadiusHeight()
		{
		}
	}
}
