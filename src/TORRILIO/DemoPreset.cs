/*
 * Describes one selectable demo character and builds it. SetupCharacter runs when the player is
 * created: it instantiates the template, sets level, gold, points and scenes, then creates and
 * equips the preset equipment and skills, recalculates factors and fills the inventory. Anything
 * that cannot be equipped lands in the inventory instead. SelectPreset runs later, only for the
 * chosen preset, and writes player-level values.
 */
using System.Collections.Generic;

using NorneFen.GDK;

using Guid = System.Guid;

namespace TORRILIO
{
    [System.Serializable]
    public class EnchantedItemReferer : ItemReferer
    {
        public int enchantLevel;
    }

    [System.Serializable]
    public class DemoPreset
    {
        [NorneFen.Template(typeof(Character))]
        public Character characterTemplate;

        [NorneFen.Localization]
        public string characterName = "DemoPlayer";

        [NorneFen.Localization]
        public string description;

        public int level;

        [NorneFen.AdvancedList("", true)]
        public List<EnchantedItemReferer> equipItems = new List<EnchantedItemReferer>();

        [NorneFen.AdvancedList("", true)]
        public List<EnchantedItemReferer> skillItems = new List<EnchantedItemReferer>();

        [NorneFen.AdvancedList("", true)]
        public List<ItemReferer> inventoryItems = new List<ItemReferer>();

        public SceneGroup masterDungeon;

        public int masterDungeonFloor;

        public ulong gold;

        public int cc;

        public bool useTutorial;

        public bool useDefaultItems;

        public Character SetupCharacter(Player player)
        {
            // Without a template nothing is created or added to the player, and null is returned.
            if (!characterTemplate)
                return null;

            var character = CharacterManager.instance.CreateInstance(characterTemplate.templateId, Guid.NewGuid()) as Character;

            // The character joins the player before its own SetupCharacter runs.
            player.AddCharacter(character);
            character.SetupCharacter();

            character.levelContainer.Level = level;
            character.gold = gold;

            // Point values are recalculated for the new level before SetFull fills them, so the
            // character starts at full.
            character.pointContainer.UpdateValues(false);
            character.pointContainer.SetFull();

            // The Guid constructor throws if respawnScene is not a valid GUID string.
            character.actor.sceneId = new Guid(character.respawnScene);

            var masterScene = SceneManager.instance.FindScene(masterDungeon, masterDungeonFloor);

            if (masterScene)
            {
                // Left unchanged when the dungeon and floor pair names no scene.
                character.huntingSceneId = masterScene.templateId;
            }

            if (useDefaultItems)
            {
                // Default items are set up before the preset lists, so preset equipment can
                // displace them.
                character.SetupDefaultItems();
            }

            for (int i = 0; i < equipItems.Count; ++i)
            {
                var equipReferer = equipItems[i];

                // Skips empty references and non-equipment templates, so the cast below matches
                // the template type.
                if (!equipReferer.isValid || !(equipReferer.item is ItemEquipment)) continue;

                var item = ItemManager.instance.CreateInstance(equipReferer.item.templateId, Guid.NewGuid()) as ItemEquipment;
                var pet = item as ItemPet;

                item.itemCount = equipReferer.itemCount;
                item.DiceOptions();
                item.SetupItem(true);

                if (pet)
                {
                    // as default enchant value
                    pet.petInstance.petGeneration = equipReferer.enchantLevel;
                }
                else
                {
                    item.enchantLevel = equipReferer.enchantLevel;
                }

                NorneFen.GDK.Item prevItem;

                // When equipping fails the item goes to the inventory; when it succeeds and
                // displaces an item that no container holds, that item is force-added so it is not
                // lost.
                if (!character.itemEquipments.EquipItem(item.equipSlot, item, out prevItem))
                    character.itemInventory.AddItem(item);
                else if (prevItem && prevItem.itemContainer == null)
                    character.itemInventory.AddItemForce(prevItem);
            }

            for (int i = 0; i < skillItems.Count; ++i)
            {
                var equipReferer = skillItems[i];

                if (!equipReferer.isValid || !(equipReferer.item is ItemSkill)) continue;

                var item = ItemManager.instance.CreateInstance(equipReferer.item.templateId, Guid.NewGuid()) as ItemSkill;

                item.enchantLevel = equipReferer.enchantLevel;
                item.itemCount = equipReferer.itemCount;
                item.SetupItem(true);

                // Skills fill the next free slot in sequence; once none is left they go to the
                // inventory.
                if (!character.skillEquipments.EquipItemSequence(item))
                    character.itemInventory.AddItem(item);
            }

            // Factors are recomputed after all equipment and skills are in place and before the
            // inventory items are added.
            character.factorContainer.UpdateValues(true);

            for (int i = 0; i < inventoryItems.Count; ++i)
            {
                var itemReferer = inventoryItems[i];

                // Inventory entries have no type filter; any valid item is added as-is.
                if (!itemReferer.isValid) continue;

                var item = ItemManager.instance.CreateInstance(itemReferer.item.templateId, Guid.NewGuid()) as Item;

                item.itemCount = itemReferer.itemCount;
                item.SetupItem(true);

                character.itemInventory.AddItem(item);
            }

            return character;
        }

        public void SelectPreset(Character character)
        {
            // These values live on the player, so only the chosen preset writes them.
            character.player.playerName = characterName;
            character.player.cc = cc;

            SceneManager.instance.SetDungeonMasterLevel(character, masterDungeon, masterDungeonFloor);
        }
    }
}
