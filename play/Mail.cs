// Mail: the mail kept in each mail box, the mail box dialog with a row for each mail (read,
// receive, delete), the dialog that reads one, and the town's button that opens the self
// character's mail box.
using NorneFen.Mail;
using NorneFen.UI;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class Mail
	{
		public const string MailBox = "MailBox";
		public const string ReadMail = "Mail";

		static readonly string[,] sEnglish =
		{
			{ "Dialog/MailBox/Title", "Mail" },
			{ "Mail/Parcel/Title", "A parcel" },
			{ "Mail/Parcel/Message", "Something to start your journey with." },
			{ "Button/Receive", "Receive" },
			{ "Button/Close", "Close" },
			{ "Word/Delete", "Delete" },
		};

		public static void Add(GameObject root)
		{
			Localization.AddTexts(root, sEnglish);

			root.GetComponentInChildren<MailManager>().mailBoxPrefab.mailPrefab = UnityPlayer.NewPrefab("Mail").AddComponent<TORRILIO.Mail>();

			DialogManager dialogs = root.GetComponentInChildren<DialogManager>();
			dialogs.dialogPrefabs.Add(NewMailBox(root.GetComponentInChildren<TORRILIO.DataProxy>()));
			dialogs.dialogPrefabs.Add(NewReadMail());
		}

		public static void AddTownButtons(GameObject layout)
		{
			Child(layout, "BtnMail").AddComponent<BtnOpenDialog>().dialogType = MailBox;
		}

		/// <summary>
		/// The mail box dialog: its owner is the self character, as the data proxy gives it, and a
		/// row for each mail with the mail's title, sender and parcel.
		/// </summary>
		static UIDlgMailBox NewMailBox(TORRILIO.DataProxy proxy)
		{
			UIDlgMailBox dialog = Dialogs.NewCommon<UIDlgMailBox>(MailBox);
			Social.Localized(dialog.textTitle, "Dialog/MailBox/Title");
			DataPropertySetter owner = dialog.gameObject.AddComponent<DataPropertySetter>();
			owner.propertyContainer = dialog;
			owner.propertyName = "owner";
			owner.dataContainer = proxy;
			owner.dataName = "selfCharacter";

			TORRILIO.UIMail row = Child(dialog.gameObject, "Mail").AddComponent<TORRILIO.UIMail>();
			row.readMailDialogType = ReadMail;
			Localize(Bind(Text(row.gameObject, "Title"), row, "mail.title"));
			row.uiItemParent = Child(row.gameObject, "Parcel").transform;
			row.uiItemType = Events.RewardItemView;
			Button(row.gameObject, "BtnRead", row, "ReadMail");
			Button(row.gameObject, "BtnReceive", row, "ReceiveAttachment");
			Button(row.gameObject, "BtnDelete", row, "DeleteMail");
			dialog.mailPrefab = row;
			return dialog;
		}

		/// <summary>The dialog that reads a mail: its title, message and parcel, and the buttons it adds.</summary>
		static TORRILIO.UIDlgMail NewReadMail()
		{
			TORRILIO.UIDlgMail dialog = Dialogs.NewCommon<TORRILIO.UIDlgMail>(ReadMail);
			Localize(Bind(dialog.textTitle, dialog, "mail.title"));
			Localize(Bind(dialog.textContent, dialog, "mail.message"));
			dialog.uiItemParent = Child(dialog.gameObject, "Parcel").transform;
			dialog.uiItemType = Events.RewardItemView;
			return dialog;
		}

		/// <summary>A bound text that shows its value's text in the current language.</summary>
		static void Localize(UnityEngine.UI.Text text)
		{
			text.GetComponent<DataDisplayer>().displayType = DataDisplayer.DisplayType.Localized;
		}
	}
}
