/*
 * Builds the incubator slot list for the local character and rebuilds it whenever that character's
 * incubator slots change. It works in two modes. When the incubatorSlot template is set, slots are
 * cloned and appended, and clearing destroys them. When it is not set, entries already in
 * incubatorSlots are reused by index, and clearing only empties their pet item. RefreshSlots fills
 * the list in this order: incubating pets, empty open slots, locked slots, and then one expandable
 * slot with its price.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen;
using NorneFen.UI;

namespace TORRILIO
{
	public class UIIncubatorSlots : NorneFen.DataContainer
	{
		/// <summary>
		/// Template for new slots. When it is null, incubatorSlots must already hold the slot
		/// views.
		/// </summary>
		public UIIncubatorSlot incubatorSlot;

        /// <summary>
        /// Price of the next slot to buy. It is reset once the character reaches the manager's
        /// limit.
        /// </summary>
        [DataObservable]
		public Currency incubatorSlotPrice = new Currency();

        public List<UIIncubatorSlot> incubatorSlots = new List<UIIncubatorSlot>();

		protected virtual void Awake ()
		{
			if(D.selfCharacter)
			{
				D.selfCharacter.onChangeIncubatorSlots.Add(OnChangeSlots);
			}
		}

		protected virtual void OnDestroy()
		{
            if (D.selfCharacter)
            {
                D.selfCharacter.onChangeIncubatorSlots.Remove(OnChangeSlots);
            }
		}

        public void ClearSlots(bool isDestroying)
        {
            foreach (UIIncubatorSlot slot in incubatorSlots)
            {
                if (incubatorSlot)
                {
                    UIManager.Destroy(slot.gameObject);
                }
                else
                {
                    if (slot)
                    {
                        slot.itemPet = null;
                    }
                }
            }

            // The list is emptied only in template mode. Otherwise it is kept so RefreshSlots can
            // reuse the entries by index.
            if (incubatorSlot)
            {
                incubatorSlots.Clear();
            }
        }
		
		public void RefreshSlots()
		{
			if(!D.selfCharacter || !CharacterManager.instance)
            {
                return;
            }

			// Counts the incubating pets placed so far, and ends as the index of the first empty
			// slot.
			int index = 0;
			for(int i = 0; i < D.selfCharacter.itemInventory.slotCount; i ++)
			{
				ItemPet itemPet = D.selfCharacter.itemInventory.GetItem(i) as ItemPet;
				// Only pet items whose pet instance has an incubator get a slot.
				if(!itemPet || !itemPet.petInstance || !itemPet.petInstance.incubator)
					continue;

				if(incubatorSlot)
				{
					incubatorSlots.Add(incubatorSlot.AddSlot(index, itemPet, D.selfCharacter));
				}
				else if(incubatorSlots.Count > index && incubatorSlots[index])
				{
					incubatorSlots[index].Setup(index, itemPet, D.selfCharacter);
				}

				index ++;
			}

			// Example: with 2 incubating pets and maxIncubatorSlots 4, slots 2 and 3 are set up
			// empty.
			for(int i = index; i < D.selfCharacter.maxIncubatorSlots; i ++)
			{
				if(incubatorSlot)
				{
					incubatorSlots.Add(incubatorSlot.AddSlot(i, null, D.selfCharacter));
				}
				else if(incubatorSlots.Count > i && incubatorSlots[i])
				{
					incubatorSlots[i].Setup(i, null, D.selfCharacter);
				}
			}
			
			//Locked slot.
			for(int i = D.selfCharacter.maxIncubatorSlots + 1; i < CharacterManager.instance.maxIncubatorSlots; i ++)
			{
				// Locked slots start at maxIncubatorSlots + 1. With an own maximum of 4 and a
				// manager maximum of 8, this gives indices 5 to 7, leaving index 4 for the
				// expandable slot.
				if(incubatorSlot)
				{
					incubatorSlots.Add(incubatorSlot.AddSlot(i, null, D.selfCharacter));
				}
				else if(incubatorSlots.Count > i && incubatorSlots[i])
				{
					incubatorSlots[i].Setup(i, null, D.selfCharacter);
				}
			}
			
			// At the manager's limit, no expandable slot is shown.
			if(D.selfCharacter.maxIncubatorSlots >= CharacterManager.instance.maxIncubatorSlots)
			{
				incubatorSlotPrice.Reset();
			}
			else
			{
				//Expandable slot.
				if(incubatorSlot)
				{
					// The buy slot is added after the locked ones at the end of the list, with the
					// index of the next slot to buy.
					incubatorSlots.Add(incubatorSlot.AddSlot(D.selfCharacter.maxIncubatorSlots, null, D.selfCharacter));
				}
				else if(incubatorSlots.Count > D.selfCharacter.maxIncubatorSlots && incubatorSlots[D.selfCharacter.maxIncubatorSlots])
				{
					// In reuse mode, the entry at index maxIncubatorSlots becomes the buy slot.
					incubatorSlots[D.selfCharacter.maxIncubatorSlots].Setup(D.selfCharacter.maxIncubatorSlots, null, D.selfCharacter);
				}
				
				// The price is looked up by the character's current slot count, giving the price
				// of the next slot.
				incubatorSlotPrice.CopyFrom(CharacterManager.instance.incubatorSlotPrices.GetCurrency(D.selfCharacter.maxIncubatorSlots, true));
			}
		}

		public void ExpandSlot()
		{
            // Does nothing once the character has reached the manager's limit.
            if (D.selfCharacter.maxIncubatorSlots >= CharacterManager.instance.maxIncubatorSlots)
            { 
                return;
            }

            D.selfCharacter.BuyIncubatorSlot(true);
		}

        public void IncubateDoll(ItemPet itemPet)
        {
            if(itemPet && itemPet.petInstance)
            {
                itemPet.petInstance.Incubate(null);
            }
        }

		protected virtual void OnChangeSlots(Character character)
		{
			// Only changes to the local player rebuild the list. Clearing first keeps template
			// mode from appending a second set of slots.
			if(character.isSelfPlayer)
			{
				ClearSlots(false);
				RefreshSlots();
			}
		}
	}
}
