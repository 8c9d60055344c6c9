// The characters' templates and their actors: the default character that a new player gets. A
// model is a blank placeholder: an empty object with the components the code looks up (the
// animator with its clips, the collider).
using NorneFen.GDK;
using TORRILIO;
using UnityEngine;
using UnityEngine.AI;
using static Play.Content;

namespace Play
{
	public static class Characters
	{
		/// <summary>The default character template: the player's hero.</summary>
		public static TORRILIO.Character NewHero()
		{
			TORRILIO.Character hero = Templates.Template<TORRILIO.Character>("Hero", Templates.HeroId);
			hero.respawnScene = Templates.TownId;
			hero.levelFactors.Add(new LevelFactor { MaxEXP = 100f, MaxHP = 100f, MaxMP = 50f, PhysicalDamage = 10f, PhysicalDefense = 2f, Accuracy = 10f, HitRate = 1f, MoveSpeed = 4f });
			hero.levelFactors.Add(new LevelFactor { MaxEXP = 300f, MaxHP = 150f, MaxMP = 70f, PhysicalDamage = 14f, PhysicalDefense = 3f, Accuracy = 12f, HitRate = 1f, MoveSpeed = 4f });
			hero.defaultItems.Add(Items.Referer(Items.SwordId));
			hero.defaultItems.Add(Items.Referer(Items.PotionId, 5));
			hero.defaultItems.Add(Items.Referer(Shop.GoldId, 1000));
			GameObject go = hero.gameObject;

			CharacterActor actor = go.AddComponent<CharacterActor>();
			actor._actorResRef.resourcePath = ActorRes("Actors/Hero");
			actor.actionSet = Actions(go);
			go.AddComponent<TORRILIO.PlayerController>();
			go.AddComponent<PlayerControllerInput>();

			foreach (ItemBagType type in new[] { ItemBagType.ItemInventory, ItemBagType.HuntingBag, ItemBagType.Storage, ItemBagType.TrashBag })
				Add<TORRILIO.ItemBag>(go).bagName = type.ToString();
			Add<ItemEquipments>(go)._equipName = "ItemEquipments";
			Add<SkillEquipments>(go)._equipName = "SkillEquipments";
			Add<LevelContainer>(go);
			Set(Add<FactorContainer>(go), "_PotionCount", 20f);
			Add<CombatHistory>(go);
			Fighters.SetupHero(hero);
			ItemCatalogue.SetupHero(hero);
			return hero;
		}

		/// <summary>The action set of a character, each action on the set's object.</summary>
		public static ObjectContainerBase_M Actions(GameObject character)
		{
			GameObject go = Child(character, "Actions");
			ActionSet set = go.AddComponent<ActionSet>();
			set.Idle = go.AddComponent<ActionIdle>();
			set.Move = go.AddComponent<ActionMove>();
			set.Attack = go.AddComponent<ActionAttack>();
			set.Dead = go.AddComponent<ActionDead>();
			set.Paralyzed = go.AddComponent<ActionParalyzed>();
			set.Teleport = go.AddComponent<ActionTeleport>();
			set.Skill = go.AddComponent<ActionSkill>();
			set.Stun = go.AddComponent<ActionStun>();
			return set;
		}

		/// <summary>The actor's resource: a blank model, added to the resources by its path.</summary>
		public static string ActorRes(string path)
		{
			GameObject model = UnityPlayer.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
			model.AddComponent<Animator>();
			TORRILIO.ActorRes res = model.AddComponent<TORRILIO.ActorRes>();
			res.actorAnimator = model.AddComponent<ActorAnimator3D>();
			res.animEvent = model.AddComponent<AnimEvent>();
			UnityPlayer.AddResource(path, model);
			return path;
		}
	}
}
