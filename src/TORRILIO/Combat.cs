/*
 * Defines a pooled, JSON-serializable record of one combat outcome and a static damage calculator.
 * CombatEvent stores the opponent's identity as ids and a name, and caches the scene and opponent
 * templates it looks up from those ids. It owns its pooled CombatDropItem entries and hands them
 * back on Clear. CombatHelper turns two factor sets into a pooled Damage through a fixed order:
 * base damage minus defense, time scaling, skill or dodge-and-spread branch, critical, minimum
 * floor, then reflection. The caller owns the returned Damage and disposes it, as the float
 * wrappers do.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using Newtonsoft.Json;

namespace TORRILIO
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class CombatDropItem : ItemReferer
	{
		/// <summary>
		/// Has no JsonProperty, so under opt-in serialization it is not written to or read from
		/// JSON.
		/// </summary>
		public bool isPkDropItem { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class CombatEvent : IDataContainer
	{
		/// <summary>
		/// Not serialized, so a deserialized event gets a fresh id rather than the one it was saved
		/// with.
		/// </summary>
		public Guid eventId = Guid.NewGuid();

		[JsonProperty]
		[JSONData]
		[DataObservable]
		public bool isAutoPlay = false;

		[DataObservable]
		[JSONData]
		[JsonProperty]
		public DateTime utcTime = DateTime.MinValue;

		[JsonProperty]
		[JSONData]
		public Guid vsUserId = Guid.Empty;

		[JsonProperty]
		[JSONData]
		public Guid sceneId = Guid.Empty;

		/// <summary>
		/// Cache for the scene getter; it is refetched whenever its template id no longer matches
		/// sceneId.
		/// </summary>
		private Scene mVsScene;
		
		[DataObservable]
		[JSONData]
		[JsonProperty]
		public string vsCharacterName = string.Empty;

		[JsonProperty]
		[JSONData]
		public Guid vsCharacterId = Guid.Empty;

		[JsonProperty]
		[JSONData]
		public Guid vsCharacterTemplateId = Guid.Empty;

		private Character mVsCharacter;

		/// <summary>
		/// Not serialized, so after loading from JSON this stays 0 until vsCharacter is assigned.
		/// </summary>
		[DataObservable]
		public int vsCharacterLevel = 0;

		[DataObservable]
		[JSONData]
		[JsonProperty]
		public CombatResult result;

		[DataObservable]
		[JSONData]
		[JsonProperty]
		public bool isPlaying;

		[JSONData]
		[JsonProperty]
		public List<CombatDropItem> dropItems = new List<CombatDropItem>();

		[DataObservable]
		public DateTime localTime
		{
			get
			{
				return utcTime.ToLocalTime();
			}
		}

		[DataObservable]
		public Scene scene
		{
			get
			{
				// Looks the template up again when the cache is empty or sceneId has changed since
				// the last lookup.
				if( !mVsScene || mVsScene.templateId != sceneId )
				{
					mVsScene = SceneManager.instance.GetTemplate( sceneId ) as Scene;
				}
				
				return mVsScene;
			}
		}

		[DataObservable]
		public Character vsCharacter
		{
			get
			{
				if( !mVsCharacter || mVsCharacter.templateId != vsCharacterTemplateId )
				{
					mVsCharacter = CharacterManager.instance.GetTemplate( vsCharacterTemplateId ) as Character;
				}

				return mVsCharacter;
			}

			set
			{
				// When CheckUpdateData returns false the copied identity fields are left
				// untouched.
				if( !this.CheckUpdateData("vsCharacter", ref mVsCharacter, value ) )
				{
					return;
				}

				if( mVsCharacter )
				{
					vsUserId = mVsCharacter.userId;
					vsCharacterName = mVsCharacter.characterName;
					vsCharacterId = mVsCharacter.instanceId;
					vsCharacterTemplateId = mVsCharacter.templateId;
					// A character without a level container records level 0.
					vsCharacterLevel = mVsCharacter.levelContainer ? (int)mVsCharacter.levelContainer.Level : 0;
				}
				else
				{
					vsUserId = Guid.Empty;
					vsCharacterName = string.Empty;
					vsCharacterId = Guid.Empty;
					vsCharacterTemplateId = Guid.Empty;
					vsCharacterLevel = 0;
				}
			}
		}

		public bool isHuntingEvent
		{
			get
			{
				return result == CombatResult.Hunting;
			}
		}

		public bool isDeadEvent
		{
			get
			{
				return result == CombatResult.Dead;
			}
		}

		public bool isPKEvent
		{
			get
			{
				return result == CombatResult.PKing ||
					result == CombatResult.PK_Lose ||
					result == CombatResult.PK_Lose_Portal ||
					result == CombatResult.PK_Win ||
					result == CombatResult.PK_Win_Portal;
			}
		}

		[DataObservable]
		public bool isPortal
		{
			get
			{
				return result == CombatResult.PK_Win_Portal || result == CombatResult.PK_Lose_Portal;
			}
		}

		[DataObservable]
		public bool isWon
		{
			get
			{
				return result == CombatResult.PK_Win;
			}
		}

		[DataObservable]
		public bool isLost
		{
			get
			{
				return result == CombatResult.PK_Lose;
			}
		}

		/// <summary>
		/// True for PK_Lose and Dead only; PK_Lose_Portal does not count as dropped.
		/// </summary>
		public bool isDropped
		{
			get
			{
				return isLost || isDeadEvent;
			}
		}

		public static CombatEvent New()
		{
			CombatEvent instance = ObjectPoolManager.New<CombatEvent>();
			// A pooled instance should come back empty; leftover drops are logged and cleared so
			// they don't leak into the new event.
			if( instance.dropItems.Count > 0 )
			{
				LogMon.LogError("CombatEvent.New() error : dropItems is no empty !!!", null );
				instance.Clear();
			}
			return instance;
		}

		public void Clear()
		{
			eventId = Guid.NewGuid();
			isAutoPlay = false;
			utcTime = DateTime.MinValue;
			vsUserId = Guid.Empty;
			sceneId = Guid.Empty;
			mVsScene = null;
			vsCharacterName = string.Empty;
			vsCharacterId = Guid.Empty;
			vsCharacterTemplateId = Guid.Empty;
			mVsCharacter = null;
			vsCharacterLevel = 0;
			result = CombatResult.None;
			isPlaying = false;

			// Drop items are pooled objects owned by this event, so they are returned before the
			// list is emptied.
			for( int i = 0; i < dropItems.Count; i++ ){
				ObjectPoolManager.Return( dropItems[i] );
			}

			dropItems.Clear();
		}

		public void Dispose()
		{
			// Clear runs first so the drop items go back to the pool before this event does.
			Clear();

			ObjectPoolManager.Return( this );
		}

		public bool AddDropItem( Guid templateId, int count, CombatHistory history )
		{
			// Merges by template: adding 3 of a template already held with 2 leaves one entry with
			// 5. Always returns true.
			for( int i = 0; i < dropItems.Count; i++ ){
				if( dropItems[i].item.templateId == templateId ) {
					dropItems[i].itemCount += count;
					return true;
				}
			}
			
			CombatDropItem dropItem = ObjectPoolManager.New<CombatDropItem>();
			dropItem.templateGuid = templateId;
			dropItem.itemCount = count;
			dropItems.Add( dropItem );
			return true;
		}

		public void Validate()
		{
			// Unspecified ticks are relabeled as UTC without shifting them; only Local values are
			// actually converted.
			if( utcTime.Kind == DateTimeKind.Unspecified )
			{
				utcTime = new DateTime(utcTime.Ticks, DateTimeKind.Utc );
			}
			else if( utcTime.Kind == DateTimeKind.Local )
			{
				utcTime = utcTime.ToUniversalTime();
			}
		}
	}
	
	public class CombatHelper : ManagerBase<CombatHelper>
	{
		/// <summary>
		/// Default damage spread of plus or minus 10 percent; CalcDamage copies it into a local
		/// before narrowing it, so the shared value is not changed.
		/// </summary>
		public static Vector2 DAMAGE_RANGE = new Vector2(0.9f, 1.1f);
		public bool debugDamage;

		public static float CalcResultDamage(ICommonFactorContainer attackerFactors, ICommonFactorContainer targetFactors, bool attackerPlayer, bool targetPlayer, float damageTime, bool isSkill, bool isSimulating = false)
		{
			// The Damage is only needed for its number, so it is disposed back to the pool before
			// returning.
			Damage damage = CalcDamage(attackerFactors, targetFactors, attackerPlayer, targetPlayer, damageTime, isSkill);
			float result = damage.resultDamage;
			damage.Dispose();
			return result;
		}

		public static float CalcResultDamage( Character attacker, Character target, float damageTime, bool isSkill, bool isSimulating = false)
		{
			Damage damage = CalcDamage(attacker, target, damageTime, isSkill, isSimulating);
			float result = damage.resultDamage;
			damage.Dispose();
			return result;
		}

		public static Damage CalcDamage(Character attacker, Character target, float damageTime, bool isSkill, bool isSimulating = false)
		{
			// Fills the actor fields the factor-only overload leaves null, and takes the hit
			// colour from the attacker's actor resource when it has one.
			Damage result = CalcDamage(attacker.factorContainer, target.factorContainer, attacker.isPlayer, target.isPlayer, damageTime, isSkill);
			result.attacker = attacker.actor;
			result.target = target.actor;
			if( result.attacker.actorRes )
			{
				result.damageColor = result.attacker.actorRes.damageColor;
			}
			return result;
		}

		public static Damage CalcDamage(ICommonFactorContainer attackerFactors, ICommonFactorContainer targetFactors, bool attackerPlayer, bool targetPlayer, float damageTime, bool isSkill)
		{
			// Every flag and reference is reset explicitly because NewDamage hands out a pooled
			// instance.
			Damage result = Damage.NewDamage();
			result.isSkill = isSkill;
			result.isMissed = false;
			result.isCriticalHit = false;
			result.attacker = null;
			result.target = null;
			result.uiDamage = null;
			result.projectile = null;
			
			float attackValue, defenseValue, randomValue;

			// Scale factors are added to 1, so PhysicalDamage 100 with PhysicalScale 0.2 gives
			// 120.
			float physicalDamage = attackerFactors.PhysicalDamage * (attackerFactors.PhysicalScale + 1f);
			float physicalDefense = targetFactors.PhysicalDefense * (targetFactors.PhysicalScale + 1f);
			float magicalDamage = attackerFactors.MagicalDamage;
			float magicalDefense = targetFactors.MagicalDefense;
			float minDamage = attackerFactors.MinDamage;

			// Player against player halves both defenses: a physical defense of 50 counts as 25.
			if( attackerPlayer && targetPlayer )
			{
				physicalDefense /= 2;
				magicalDefense /= 2;
			}

			result.damageTime = damageTime;
			// Defense larger than damage clamps to 0 instead of going negative.
			result.basePhysicalDamage = Mathf.Max(0, physicalDamage - physicalDefense);
			result.baseMagicalDamage = Mathf.Max(0, magicalDamage - magicalDefense);

			// A positive damageTime turns per-hit values into damage over that time: base 95 with
			// damageTime 1 and AttackSpeed 1.5 becomes 142.5, and minDamage scales the same way.
			if( damageTime > 0 )
			{
				result.basePhysicalDamage *= (damageTime * attackerFactors.AttackSpeed);
				result.baseMagicalDamage *= (damageTime * attackerFactors.AttackSpeed);
				minDamage *= (damageTime * attackerFactors.AttackSpeed);
			}

			attackValue = result.basePhysicalDamage + result.baseMagicalDamage;

			// Skills never dodge, never roll the spread and never crit; they only miss when the
			// scaled damage is exactly 0.
			if( isSkill )
			{
				result.hitDamage = attackValue * (targetFactors.SkillScale + 1f);
				result.criticalRate = 0;
				// DebuffDefense is a percentage: 20 leaves 80 percent of the skill damage.
				result.hitDamage *= (1 - (targetFactors.DebuffDefense * 0.01f));

				if( result.hitDamage == 0 )
				{
					result.isMissed = true;
				}
			}
			else
			{
				// Chance to dodge is the agility-over-hit-rate margin scaled by DodgeScale; a
				// value of 0 or below never misses and one above 1 always does.
				defenseValue = (targetFactors.Agility - attackerFactors.HitRate) * (targetFactors.DodgeScale + 1);

				if( UnityEngine.Random.Range(0f, 1f) < defenseValue )
				{
					result.isMissed = true;
					result.hitDamage = 0;
				}
				else
				{
					result.hitDamage = attackValue;
				}

				// During a tutorial the random spread and critical rolls are skipped, so hits are
				// exactly attackValue and never critical.
				if( !ManagerBase<TutorialManager>.instance || !ManagerBase<TutorialManager>.instance.isPlayingTutorial )
				{
					Vector2 damageRange = DAMAGE_RANGE;
					float accuracy = attackerFactors.Accuracy / 100f;
					// Positive Accuracy raises the low end, negative lowers the high end, never
					// crossing: Accuracy 5 gives 0.95 to 1.1, Accuracy -30 gives exactly 0.9.
					if( accuracy > 0 ) {
						damageRange.x = Mathf.Min(damageRange.y, damageRange.x + accuracy);
					}
					else {
						damageRange.y = Mathf.Max(damageRange.x, damageRange.y + accuracy);
					}

					result.damageRangeValue = UnityEngine.Random.Range(damageRange.x, damageRange.y);
					result.hitDamage *= result.damageRangeValue;
					if( !result.isMissed )
					{
						randomValue = UnityEngine.Random.Range(0f, 1f);
						result.isCriticalHit = randomValue <= attackerFactors.CriticalRate;
					}
				}
			}

			// A critical doubles and then applies the bonus: CriticalHit 0.5 gives criticalRate
			// 1.5 and hitDamage times 3.
			if( result.isCriticalHit )
			{
				result.criticalRate = 1f + attackerFactors.CriticalHit;
				result.hitDamage *= 2 * result.criticalRate;
			}
			else
			{
				result.criticalRate = 0;
			}

			if( !result.isMissed )
			{
				// The minimum damage floor applies only to hits; a miss stays at 0.
				result.resultDamage = Mathf.Max(result.hitDamage, minDamage);
				// The whole result is booked as magical whenever the attacker has any magical
				// damage, otherwise as physical.
				if( attackerFactors.MagicalDamage > 0 )
				{
					result.magicalDamage = result.resultDamage;
				}
				else
				{
					result.physicalDamage = result.resultDamage;
				}

				// Only skills can be reflected; a reflected hit deals 0 to the target and stores
				// the bounced amount for CalcReflectionDamage.
				if( result.isSkill && targetFactors.ReflectionRate > 0 )
				{
					float reflectionValue = UnityEngine.Random.Range( 0, 1f );
					if( reflectionValue < targetFactors.ReflectionRate )
					{
						result.reflectionDamage = result.resultDamage * targetFactors.ReflectionScale;
						result.resultDamage = 0;
					}
				}
			}
			else
			{
				result.resultDamage = 0f;
			}

			// In tool mode the critical and missed flags are rerolled one chance in three each,
			// while resultDamage keeps its computed value.
			if( AppManager.isTool )
			{
				int missedRand = UnityEngine.Random.Range(0, 3);
				result.isCriticalHit = missedRand == 0;
				result.isMissed = missedRand == 1;
			}

			return result;
		}

		public static Damage CalcReflectionDamage( Damage source )
		{
			Damage result = Damage.NewDamage();
			result.CopyFrom(source);
			// Attacker and target swap, and the reflected amount becomes the new damage;
			// reflectionDamage is zeroed so this copy carries no pending reflection.
			result.attacker = source.target;
			result.target = source.attacker;
			result.resultDamage = source.reflectionDamage;
			result.reflectionDamage = 0;
			result.reflectedCount = source.reflectedCount + 1;
			// The split keeps the source's physical and magical share.
			result.physicalDamage = result.resultDamage * (source.physicalDamage / (source.physicalDamage + source.magicalDamage));
			result.magicalDamage = result.resultDamage * (source.magicalDamage / (source.physicalDamage + source.magicalDamage));
			return result;
		}

		/// <summary>
		/// Deterministic estimate that ignores defense, spread and criticals: damage 50 plus 10 at
		/// AttackSpeed 2 is 120 per second, so 600 max HP takes 5 seconds.
		/// </summary>
		public static float CalcKillTime(Character attacker, Character target)
		{
			float totalDmg = attacker.factorContainer.PhysicalDamage + attacker.factorContainer.MagicalDamage;
			float dps = totalDmg * attacker.factorContainer.AttackSpeed;
			float maxHp = target.pointContainer.MaxHP;
			return maxHp / dps;
		}

		/// <summary>
		/// Steps in whole seconds using the full random damage path; 300 HP taking 120 per step
		/// ends at t 3, and the result never exceeds maxTime.
		/// </summary>
		public static float SimulateKillTime(Character attacker, Character target, float maxTime = 60f)
		{
			float hp = target.pointContainer.MaxHP;
			float t = 0;
			while( hp > 0 && t < maxTime )
			{
				t++;
				float attackValue = CalcResultDamage(attacker, target, 1f, false, true);
				hp -= attackValue;
			}
			return Mathf.Min(maxTime, t);
		}
	}
}
