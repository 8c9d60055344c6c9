/*
 * A mail whose attachment carries extra item state read from JSON: enchant level, enchant count,
 * option data and an unknown flag. ReceiveAttachment first lets the base class place the item,
 * then logs the extra values. It writes them onto the received item, rebuilds pet skills for pets,
 * and fills equipment options from the stored JSON text.
 */
using NorneFen;
using NorneFen.GDK;
using NorneFen.Mail;
using NorneFen.Network;
using Newtonsoft.Json;
using System;

namespace TORRILIO
{
  public class Mail : NorneFen.Mail.Mail
  {
    /// <summary>
    /// Each numeric field takes effect only when above zero, so a value of 0 leaves the received
    /// item's own value unchanged.
    /// </summary>
    [JsonProperty(PropertyName = "ContentEnchantLevel", NullValueHandling = NullValueHandling.Ignore)]
    public int enchantLevel;
    [JsonProperty(PropertyName = "ContentEnchantCount", NullValueHandling = NullValueHandling.Ignore)]
    public int enchantCount;
    [JsonProperty(PropertyName = "ContentItemOptions", NullValueHandling = NullValueHandling.Ignore)]
    public string itemOptions;
    [JsonProperty(PropertyName = "ContentIsUnknown", NullValueHandling = NullValueHandling.Ignore)]
    public int isUnknown;

    public override bool ReceiveAttachment(NorneFen.GDK.ItemBag itemBag, out NorneFen.GDK.Item _receivedItem, out NorneFen.Network.NetworkSystemLog systemLog)
    {
      if (!base.ReceiveAttachment(itemBag, out _receivedItem, out systemLog))
        return false;

      if (systemLog != null)
      {
        systemLog
          .AddLogValue("EnchantLevel", enchantLevel.ToString())
          .AddLogValue("EnchantCount", enchantCount.ToString())
          .AddLogValue("ItemOptions", itemOptions)
        ;
      }

      // A successful base call may still yield no item; the extra fields are then ignored and the
      // call still reports success.
      if (!_receivedItem)
        return true;

      var item = _receivedItem as TORRILIO.Item;
      var petItem = item as ItemPet;

      if (enchantLevel > 0)
      {
        item.enchantLevel = enchantLevel;
        if (petItem)
        {
          // For pets the enchant level also becomes the pet generation, and the pet's skills are
          // set up again after that change.
          petItem.petInstance.petGeneration = enchantLevel;
          FactorManager.instance.SetupPetSkills(petItem.petInstance, true);
        }
      }
      if (enchantCount > 0)
        item.enchantCount = enchantCount;

      if (isUnknown > 0)
        item.isUnknown = true;

      var itemEquipment = item as ItemEquipment;
      if(itemEquipment && !string.IsNullOrEmpty(itemOptions))
      {
        try
        {
          // A parse failure is only logged: the receive is not undone, the item keeps whatever
          // options the parse left, and the method still returns true.
          JsonDotNetHelper.FromJson(itemEquipment.itemOptions, itemOptions);
        }
        catch(Exception exception)
        {
          LogMon.LogError(exception.ToString());
          LogMon.LogError("Mail.ReceiveAttachment() error : exception during receiving item option (" + itemOptions + ")");
        }
      }

      return true;
    }
  }
}
