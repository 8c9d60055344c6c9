/*
 * A mail list entry that exposes which single button to show and lets the self character take the
 * attachment. The three button properties are exclusive: Read if the mail has a message, otherwise
 * Receive if it has an attachment, otherwise Delete; with no mail all three are true.
 * ReceiveAttachment puts the item in the self character's inventory, plays the reward dialog and
 * deletes the mail.
 */
using NorneFen;
using NorneFen.Mail;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
  public class UIMail : NorneFen.Mail.UIMail
  {
    public bool deleteAfterReceive = true;

    [DataObservable]
    public bool showReadButton
    {
      get
      {
        return !mail || !string.IsNullOrEmpty(mail.message);
      }
    }

    [DataObservable]
    public bool showReceiveButton
    {
      get
      {
        return !mail || !showReadButton && mail.hasAttachment;
      }
    }

    [DataObservable]
    public bool showDeleteButton
    {
      get
      {
        return !mail || !showReadButton && !showReceiveButton;
      }
    }

    public void ReceiveAttachment()
    {
      if (!mail || !mail.hasAttachment)
        return;

      if (!D.selfCharacter || !D.selfCharacter.itemInventory)
        return;

      NorneFen.GDK.Item receivedItem;
      NorneFen.Network.NetworkSystemLog systemLog;
      if (mail.ReceiveAttachment(D.selfCharacter.itemInventory, out receivedItem, out systemLog))
      {
        UIDlgRewardItem.Play(mail.attachedItem as TORRILIO.Item, mail.attachmentCount, "RewardItem");

        DeleteMail();
      }
    }

    protected override void OnChangedMail(NorneFen.Mail.Mail oldMail)
    {
      base.OnChangedMail(oldMail);

      var torrilioMail = mail as TORRILIO.Mail;

      var uiItem = mUiItem as UIItem;
      if (uiItem)
        uiItem.enchantLevel = torrilioMail ? torrilioMail.enchantLevel : 0;
    }
  }
}
