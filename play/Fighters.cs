// The fighters of the hunting scenes: the monsters and the boss (templates with their actors,
// controllers, drops and AI), the AI graphs of monsters and players, the animations that the
// attack and skill actions wait for, the path movers, and a scene's spawn manager. A model is a
// blank placeholder: an empty object with its animator's clips and the components the code looks up.
using NorneFen.FSM;
using NorneFen.GDK;
using NorneFen.GDK.AI;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.AI;
using static Play.Content;
using AI = TORRILIO.AI;

namespace Play
{
	public static class Fighters
	{
		public const string SlimeId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1210";
		public const string GoblinId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1211";
		public const string BossId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1212";
		public const string DropId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1230";
		public const string BossDropId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1231";
		public const string GoblinDropId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1232";

		static AI sMonsterAi, sPlayerAi, sPlayerManualAi;
		static TORRILIO.ActorUI sActorUi;
		static UIDamage sDamage;
		static TORRILIO.Character sSlime, sGoblin, sBoss;

		/// <summary>The monsters, the boss and their drops; the path movers of the character manager.</summary>
		public static void AddTemplates(GameObject root)
		{
			ItemDropManager drops = root.GetComponentInChildren<ItemDropManager>();
			TORRILIO.ItemManager items = root.GetComponentInChildren<TORRILIO.ItemManager>();
			ItemDrop drop = Drop(drops, "MonsterDrop", DropId, Template(items, Items.PotionId), 1f);
			// The tutorial's first drop, which its hunting step adds to a slime's: never by chance.
			drop.spawnDataList.Add(new ItemDropData { item = Template(items, ItemCatalogue.ArmorId), spawnRate = 0f, itemCount = Vector2.one });
			// The goblin's drop holds gold too, which a hot time multiplies.
			ItemDrop goblinDrop = Drop(drops, "GoblinDrop", GoblinDropId, drop.spawnDataList[0].item, 1f);
			goblinDrop.spawnDataList.Add(new ItemDropData { item = Template(items, Shop.GoldId), spawnRate = 1f, itemCount = new Vector2(10f, 10f) });
			ItemDrop bossDrop = Drop(drops, "BossDrop", BossDropId, Template(items, Items.HelmetId), 1f);

			TORRILIO.CharacterManager characters = root.GetComponentInChildren<TORRILIO.CharacterManager>();
			HuntingDialogs.SetMonsterManager(characters, root.GetComponentInChildren<UIManager>());
			characters.playerPathMover = PathMover("Mover");
			characters.otherPathMover = PathMover("Mover");
			sSlime = Monster(characters, "Slime", SlimeId, 40f, 2f, drop);
			sGoblin = Monster(characters, "Goblin", GoblinId, 60f, 3f, goblinDrop);
			sBoss = Monster(characters, "Boss", BossId, 120f, 3f, bossDrop);
		}

		/// <summary>
		/// A scene's spawn manager, on its template: the two monsters, a few at a time, and the boss,
		/// spawned on the scene's load and ten minutes after its death.
		/// </summary>
		public static SceneSpawnManager SpawnManager(GameObject scene)
		{
			SceneSpawnManager spawner = Add<SceneSpawnManager>(scene);
			spawner.maxMonsters = 4;
			spawner.otherPlayerCounts = Vector2.zero;
			spawner.spawnDataList.Add(new CharacterSpawnData { character = sSlime, spawnRate = 1f });
			spawner.spawnDataList.Add(new CharacterSpawnData { character = sGoblin, spawnRate = 1f });
			spawner.sceneBossPrefab = sBoss;
			TimedSpawnData boss = new TimedSpawnData { isBoss = true, spawnCharacter = sBoss };
			Set(boss, "_repeatMinutes", 10);
			spawner.timedSpawnList.Add(boss);
			return spawner;
		}

		static ItemDrop Drop(ItemDropManager drops, string name, string id, NorneFen.GDK.Item item, float rate)
		{
			ItemDrop drop = Templates.Template<ItemDrop>(name, id);
			drop.spawnDataList.Add(new ItemDropData { item = item, spawnRate = rate, itemCount = Vector2.one });
			drops.templatePrefabs.Add(drop);
			return drop;
		}

		static PathMoverBase PathMover(string name)
		{
			TORRILIO.PathMoverNavMesh mover = UnityPlayer.NewPrefab(name).AddComponent<TORRILIO.PathMoverNavMesh>();
			mover.agent = mover.gameObject.AddComponent<NavMeshAgent>();
			mover.collider = mover.gameObject.AddComponent<CapsuleCollider>();
			return mover;
		}

		/// <summary>A monster template: its points and factors, actor, controller with the monster AI, and drop.</summary>
		static TORRILIO.Character Monster(TORRILIO.CharacterManager characters, string name, string id, float hp, float damage, ItemDrop drop)
		{
			TORRILIO.Character monster = Templates.Template<TORRILIO.Character>(name, id);
			monster._templateName = name;
			GameObject go = monster.gameObject;
			CharacterActor actor = go.AddComponent<CharacterActor>();
			actor._actorResRef.resourcePath = Characters.ActorRes("Actors/" + name);
			Model(actor);
			actor.actionSet = Characters.Actions(go);
			MonsterController controller = go.AddComponent<MonsterController>();
			controller.dropItemSpawner = drop;
			controller.aiInstance = Ai(go, "AI", MonsterAi());
			Set(Add<PointContainer>(go), "_MaxHP", hp);
			FactorContainer factors = Add<FactorContainer>(go);
			Ranges(factors, 6f, 12f);
			Set(factors, "_PhysicalDamage", damage);
			Set(factors, "_PhysicalDefense", 1f);
			Set(factors, "_Accuracy", 8f);
			Set(factors, "_HitRate", 1f);
			Set(factors, "_MoveSpeed", 2f);
			Set(factors, "_KillerEXP", 10f);
			monster.SetupComponents();
			characters.templatePrefabs.Add(monster);
			return monster;
		}

		/// <summary>
		/// What the hero needs to fight: its animations, ranges, the auto and manual AI, and the
		/// trash bag that takes what a death drops.
		/// </summary>
		public static void SetupHero(TORRILIO.Character hero)
		{
			foreach (TORRILIO.ItemBag bag in hero.GetComponentsInChildren<TORRILIO.ItemBag>())
				bag.isTrashBag |= bag.bagName == ItemBagType.TrashBag.ToString();
			Model(hero.GetComponent<CharacterActor>());
			Ranges(hero.GetComponentInChildren<FactorContainer>(), 10f, 20f);
			TORRILIO.PlayerController controller = hero.GetComponent<TORRILIO.PlayerController>();
			controller.aiInstance = Ai(hero.gameObject, "AI", PlayerAi(false));
			controller.aiInstanceManual = Ai(hero.gameObject, "AIManual", PlayerAi(true));
			Skills.SetupHero(hero);
		}

		static void Ranges(FactorContainer factors, float sight, float chase)
		{
			Set(factors, "_SightRange", sight);
			Set(factors, "_ChaseRange", chase);
			Set(factors, "_AttackRange", 1.5f);
			Set(factors, "_HuntingBagSlot", 20f);
		}

		/// <summary>
		/// The actor's model: the animations (the clips of the actions, the attack's hit and the
		/// skill's cast as events, and the names the actor's animator plays), the damage shown over
		/// it, and the actor's UI.
		/// </summary>
		static void Model(CharacterActor actor)
		{
			if (!sActorUi)
			{
				sActorUi = Layer<TORRILIO.ActorUI>(null, "ActorUI");
				Bind(Text(sActorUi.gameObject, "Name"), sActorUi, "character.characterName");
				sDamage = UnityPlayer.NewPrefab("Damage").AddComponent<UIDamage>();
				sDamage.text = sDamage.gameObject.AddComponent<UnityEngine.UI.Text>();
				sDamage.duration = 1f;
			}
			actor.uiObjectPrefab = sActorUi;
			GameObject model = (GameObject)Resources.Load(actor._actorResRef.resourcePath);
			TORRILIO.ActorRes res = model.GetComponent<TORRILIO.ActorRes>();
			res.damagedNormal = res.damagedCritical = res.damagedMiss = sDamage;
			AnimationClip attack = new AnimationClip { name = "Attack", length = 0.8f };
			attack.AddEvent(new AnimationEvent { functionName = "OnDamage", time = 0.3f });
			AnimationClip skill = new AnimationClip { name = "Skill", length = 1f };
			skill.AddEvent(new AnimationEvent { functionName = "OnSkill", time = 0.4f });
			model.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
			{
				animationClips = new[]
				{
					new AnimationClip { name = "Idle", length = 1f, wrapMode = WrapMode.Loop },
					new AnimationClip { name = "Move", length = 1f, wrapMode = WrapMode.Loop },
					attack,
					skill,
					new AnimationClip { name = "Damaged", length = 0.3f },
					new AnimationClip { name = "Dead", length = 1f, wrapMode = WrapMode.ClampForever },
					new AnimationClip { name = "Stun", length = 1f, wrapMode = WrapMode.Loop },
				}
			};
			Set(model.GetComponent<ActorAnimator3D>(), "_animator", model.GetComponent<Animator>());
			model.GetComponent<ActorAnimator3D>().actionNames.AddRange(new[] { "Idle", "Move", "Attack", "Skill", "Damaged", "Dead", "Stun" });
		}

		/// <summary>The AI instance of a character, running a graph.</summary>
		static TORRILIO.AIInstance Ai(GameObject character, string name, AI graph)
		{
			TORRILIO.AIInstance instance = Child(character, name).AddComponent<TORRILIO.AIInstance>();
			instance.fsm = graph;
			return instance;
		}

		/// <summary>Monsters wander and look for players near them, attack the one they find or that hits them.</summary>
		static AI MonsterAi()
		{
			if (sMonsterAi)
				return sMonsterAi;
			sMonsterAi = UnityPlayer.NewPrefab("MonsterAI").AddComponent<AI>();
			AIStateIdle idle = State<AIStateIdle>(sMonsterAi, "Idle");
			AIStateAttack attack = State<AIStateAttack>(sMonsterAi, "Attack");
			sMonsterAi.startState = idle;
			Act<AIAction_Wander>(idle);
			AIAction_FindTarget find = Act<AIAction_FindTarget>(idle);
			find.aggroRangeType = AIAction_FindTarget.RangeType.Chase;
			find.searchRangeType = AIAction_FindTarget.RangeType.Sight;
			find.wakeOnNearPlayer = true;
			find.targetTypes = new[] { new AIAction_FindTarget.TargetType { actorType = ActorType.Player } };
			Transition<AITransition_SetTarget>(idle, attack);
			Transition<AITransition_ResetTarget>(attack, idle);
			return sMonsterAi;
		}

		/// <summary>
		/// A player's AI: auto-play finds monsters and attacks them; the manual one attacks only the
		/// target the player gives it.
		/// </summary>
		static AI PlayerAi(bool manual)
		{
			if (manual ? sPlayerManualAi : sPlayerAi)
				return manual ? sPlayerManualAi : sPlayerAi;
			AI ai = UnityPlayer.NewPrefab(manual ? "PlayerManualAI" : "PlayerAI").AddComponent<AI>();
			AIStateIdle idle = State<AIStateIdle>(ai, "Idle");
			AIStateAttack attack = State<AIStateAttack>(ai, "Attack");
			ai.startState = idle;
			if (!manual)
			{
				AIAction_FindTarget find = Act<AIAction_FindTarget>(idle);
				find.aggroRangeType = AIAction_FindTarget.RangeType.Sight;
				find.searchRangeType = AIAction_FindTarget.RangeType.Sight;
				find.expandRange = 4;
				find.targetTypes = new[] { new AIAction_FindTarget.TargetType { actorType = ActorType.Monster, priority = 1 }, new AIAction_FindTarget.TargetType { actorType = ActorType.Player } };
			}
			AITransition_SetTarget set = Transition<AITransition_SetTarget>(idle, attack);
			set.targetTypes = new[] { ActorType.Monster, ActorType.Player };
			Transition<AITransition_ResetTarget>(attack, idle);
			if (manual)
				sPlayerManualAi = ai;
			else
				sPlayerAi = ai;
			return ai;
		}

		static T State<T>(AI ai, string name) where T : AIStateBase
		{
			return Child(ai.gameObject, name).AddComponent<T>();
		}

		/// <summary>An action of a state, connected to it as the graph editor connects them.</summary>
		static T Act<T>(AIStateBase state) where T : AIActionBase
		{
			T action = Child(state.gameObject, typeof(T).Name).AddComponent<T>();
			AIActionConnection connection = state.gameObject.AddComponent<AIActionConnection>();
			connection.connection.endContainer = action;
			state.node.startConnections.Add(connection);
			state.OnChangeConnection();
			return action;
		}

		static T Transition<T>(StateBase from, StateBase to) where T : TransitionBase
		{
			T transition = from.gameObject.AddComponent<T>();
			transition.connection.endContainer = to;
			from.node.startConnections.Add(transition);
			return transition;
		}
	}
}
