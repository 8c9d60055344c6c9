using NorneFen.Mail;
using NorneFen.UI;

namespace TORRILIO
{
  public class UIDlgMail : NorneFen.Mail.UIDlgMail
  {
    /// <summary>
    /// Rebuilds the buttons for each mail: Receive when there is an attachment, Delete otherwise,
    /// and Close always. A mail that is not an TORRILIO.Mail gets only Close and enchant level 0.
    /// </summary>
    protected override void OnChangedMail(NorneFen.Mail.Mail oldMail)
    {
      base.OnChangedMail(oldMail);

      var torrilioMail = mail as TORRILIO.Mail;

      var uiItem = mUiItem as UIItem;
      if (uiItem)
        uiItem.enchantLevel = torrilioMail ? torrilioMail.enchantLevel : 0;

      ClearButtons();
      if (torrilioMail)
      {
        if (torrilioMail.hasAttachment)
          AddLabelButton("Button/Receive", false, OnReceiveAttachment);
        else
          AddLabelButton("Word/Delete", false, OnDeleteMail);
      }

      AddLabelButton("Button/Close", true, null);
    }

    private void OnReceiveAttachment(DialogBase dlg, object arg)
    {
      if (!mail || !mail.hasAttachment)
        return;

      var character = mail.mailBox.owner as Character;
      if (!character || !character.itemInventory)
        return;

      NorneFen.GDK.Item receivedItem;
      NorneFen.Network.NetworkSystemLog systemLog;
      // Closes and deletes only when the receive succeeded; on failure the dialog stays open. The
      // reward popup plays before the mail is deleted.
      if (mail.ReceiveAttachment(character.itemInventory, out receivedItem, out systemLog))
      {
        CloseDialog();

        UIDlgRewardItem.Play(mail.attachedItem as TORRILIO.Item, mail.attachmentCount, "RewardItem");

        DeleteMail();
      }
    }

    private void OnDeleteMail(DialogBase dlg, object arg)
    {
      DeleteMail();
      CloseDialog();
    }
  }
}
