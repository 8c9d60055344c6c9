/*
 * Sets up a game scene and creates extra players on demand. Awake splits playerNameFile's text
 * into one name per line. ProcessInit attaches a path mover to the character from D.selfCharacter
 * before the base initialization runs. OnEnterPlay throws the "Help.Auto" popup and opens it on
 * tab 1. SpawnRandomPlayer registers a player under a fresh id and gives it a random name and a
 * character built from the defaultCharacter template, with a level near D.selfCharacter's and full
 * points. It places that character in the given scene and hands it the defaultPlayerItems.
 */
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TORRILIO
{
    public class GameLogic : SceneLogic
    {
        new public static GameLogic instance
        {
            get
            {
                return SceneLogic.instance as GameLogic;
            }
        }

        public TextAsset playerNameFile;
        public List<ItemReferer> defaultPlayerItems = new List<ItemReferer>();
        /// <summary>
        /// Stays empty unless Awake finds a playerNameFile, in which case GetRandomPlayerName makes
        /// up a name instead.
        /// </summary>
        public string[] playerNames = new string[0];

        protected override void Awake()
        {
            base.Awake();

            if (playerNameFile)
            {
                playerNames = playerNameFile.text.Split('\n');
            }
        }

        protected override IEnumerator ProcessInit()
        {
            var character = D.selfCharacter;
            CharacterManager.instance.AttachPlayerPathMover(character);

            // Lets one frame pass after the path mover is attached and before the base
            // initialization starts.
            yield return null;

            yield return base.ProcessInit();
        }

        protected override void OnEnterPlay()
        {
            base.OnEnterPlay();

            var popupHelp = EventManager.instance.ThrowPopupEvent<PopupEventHelp>("Help.Auto", D.selfCharacter);
            // The tab index is set only when ThrowPopupEvent returned a popup.
            if (popupHelp)
            {
                popupHelp.tabIndex = 1;
            }
        }

        public string GetRandomPlayerName()
        {
            if (playerNames.Length == 0)
            {
                // Integer Random.Range excludes its upper bound, so the suffix runs from 1000 to
                // 9999, for example Player_4821.
                return "Player_" + UnityEngine.Random.Range(1000, 10000).ToString();
            }

            return playerNames[UnityEngine.Random.Range(0, playerNames.Length)];
        }

        public PlayerController SpawnRandomPlayer(Scene scene)
        {
            var playerId = Guid.Empty;
            Player player = null;
            // Draws new Guids until PlayerManager has no player under the id, so AddPlayer below
            // receives an unused id.
            while (true)
            {
                playerId = Guid.NewGuid();
                player = PlayerManager.instance.GetPlayer(playerId) as Player;
                if (!player)
                {
                    break;
                }
            }

            player = PlayerManager.instance.AddPlayer<Player>(playerId);
            player.playerName = GetRandomPlayerName();

            // defaultCharacter comes from SceneLogic and must be a Guid string, because the Guid
            // constructor throws on any other format.
            var character = CharacterManager.instance.CreateInstance(new Guid(defaultCharacter), Guid.NewGuid()) as Character;
            var controller = character.GetComponent<PlayerController>();
            controller.player = player;

            player.AddCharacter(character);
            player.SelectCharacter(character.instanceId);

            // The upper bound is exclusive, so with a D.selfCharacter level of 10 the new level
            // falls between 7 and 13.
            character.levelContainer.Level = UnityEngine.Random.Range(D.selfCharacter.levelContainer.Level - 3, D.selfCharacter.levelContainer.Level + 4);

            character.factorContainer.UpdateValues(false);
            D.selfCharacter.factorContainer.UpdateValues(false);
            character.pointContainer.UpdateValues(false);

            character.pointContainer.SetFull();

            character.actor.Load();
            character.SetupCharacter();

            // With a null scene the character joins no scene and keeps its current position, but
            // it still receives the default items.
            if (scene)
            {
                scene.AddObject(controller.actor);
                character.position = scene.sceneRes.GetRandomPosition();
            }

            for (int i = 0; i < defaultPlayerItems.Count; i++)
            {
                var _referer = defaultPlayerItems[i];
                // Invalid referers are skipped, and so is any template that does not yield an
                // Item; the count is set before SetupItem runs.
                if (_referer.isValid)
                {
                    var item = ItemManager.instance.CreateInstance(_referer.templateGuid, Guid.NewGuid()) as Item;
                    if (item)
                    {
                        item.itemCount = _referer.itemCount;
                        item.SetupItem();
                        character.itemInventory.AddItem(item);
                    }
                }
            }

            return controller;
        }

        /// <summary>
        /// Scales D.selfCharacter's current factor value by a random factor within range and writes
        /// the result, rounded to one decimal, as the given character's base value; for a value of
        /// 20 and a range of (0.8, 1.2), a draw of 17.46 becomes 17.5.
        /// </summary>
        void SetRangedValue(Character character, Factor factor, Vector2 range)
        {
            var value = D.selfCharacter.factorContainer.GetValue(factor);
            var v = UnityEngine.Random.Range(value * range.x, value * range.y);
            v = Mathf.Round(v * 10f) / 10f;
            character.baseFactorContainer.SetValue(factor, v);
        }
    }
}
