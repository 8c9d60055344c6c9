using System;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// One hit, from its roll (CombatHelper.CalcDamage) to its display: the amounts, the flags and
	/// the actors. Instances are pooled: NewDamage hands out a cleared one and whoever ends its use
	/// calls Dispose, which clears it and gives it back. Handlers that take it by ref may change it.
	/// </summary>
	public class Damage : IDisposable
	{
		#region Fields

		public Actor attacker;
		public Actor target;

		public bool isSkill;
		public bool isMissed;
		public bool isCriticalHit;

		/// <summary>
		/// Seconds of attacking the hit stands for; 0 for a single hit.
		/// </summary>
		public float damageTime;
		/// <summary>
		/// Physical and magical attack left after the target's defense, before any random or
		/// critical scaling.
		/// </summary>
		public float basePhysicalDamage;
		public float baseMagicalDamage;
		/// <summary>
		/// The random factor of a non-skill hit (within CombatHelper.DAMAGE_RANGE).
		/// </summary>
		public float damageRangeValue;
		/// <summary>
		/// The multiplier of a critical hit, 0 otherwise.
		/// </summary>
		public float criticalRate;
		/// <summary>
		/// The rolled damage before the minimum damage and reflection apply.
		/// </summary>
		public float hitDamage;
		/// <summary>
		/// What the target loses.
		/// </summary>
		public float resultDamage;
		/// <summary>
		/// The part of resultDamage that counts as physical, or as magical.
		/// </summary>
		public float physicalDamage;
		public float magicalDamage;
		/// <summary>
		/// What goes back to the attacker from a reflected skill hit.
		/// </summary>
		public float reflectionDamage;
		/// <summary>
		/// How many times this damage has already been reflected.
		/// </summary>
		public int reflectedCount;

		public UIDamage uiDamage;
		public Color damageColor = Color.white;

		/// <summary>
		/// The projectile carrying the hit, and the prefab it was made from.
		/// </summary>
		public Projectile projectile;
		public Projectile projectilePrefab;

		#endregion

		#region Pool

		public static Damage NewDamage()
		{
			return ObjectPoolManager.New<Damage>(int.MaxValue);
		}

		public void Dispose()
		{
			Clear();
			ObjectPoolManager.Return(this);
		}

		/// <summary>
		/// What Clear copies: a damage as new, never handed out.
		/// </summary>
		static readonly Damage sCleared = new Damage();

		void Clear()
		{
			CopyFrom(sCleared);
		}

		public void CopyFrom(Damage source)
		{
			attacker = source.attacker;
			target = source.target;
			isSkill = source.isSkill;
			isMissed = source.isMissed;
			isCriticalHit = source.isCriticalHit;
			damageTime = source.damageTime;
			basePhysicalDamage = source.basePhysicalDamage;
			baseMagicalDamage = source.baseMagicalDamage;
			damageRangeValue = source.damageRangeValue;
			criticalRate = source.criticalRate;
			hitDamage = source.hitDamage;
			resultDamage = source.resultDamage;
			physicalDamage = source.physicalDamage;
			magicalDamage = source.magicalDamage;
			reflectionDamage = source.reflectionDamage;
			reflectedCount = source.reflectedCount;
			uiDamage = source.uiDamage;
			damageColor = source.damageColor;
			projectile = source.projectile;
			projectilePrefab = source.projectilePrefab;
		}

		#endregion

		#region Projectile

		/// <summary>
		/// The hit lands when its projectile arrives; ApplyDamage then disposes it.
		/// </summary>
		public void OnReachedProjectile(Projectile reached)
		{
			if (reached)
				reached.onReached.Remove(OnReachedProjectile);

			ActionAttack.ApplyDamage(this);
		}

		#endregion

		#region Log

		public void AddLogValues(NetworkSystemLog systemLog)
		{
			if (systemLog == null)
				return;

			systemLog.AddLogValue("Damage.Attacker", attacker ? attacker.debugInfo : string.Empty);
			systemLog.AddLogValue("Damage.Target", target ? target.debugInfo : string.Empty);
			systemLog.AddLogValue("Damage.IsSkill", isSkill.ToString());
			systemLog.AddLogValue("Damage.IsMissed", isMissed.ToString());
			systemLog.AddLogValue("Damage.IsCriticalHit", isCriticalHit.ToString());
			systemLog.AddLogValue("Damage.DamageTime", damageTime.ToString());
			systemLog.AddLogValue("Damage.BasePhysical", basePhysicalDamage.ToString());
			systemLog.AddLogValue("Damage.BaseMagical", baseMagicalDamage.ToString());
			systemLog.AddLogValue("Damage.RangeValue", damageRangeValue.ToString());
			systemLog.AddLogValue("Damage.CriticalRate", criticalRate.ToString());
			systemLog.AddLogValue("Damage.Hit", hitDamage.ToString());
			systemLog.AddLogValue("Damage.Result", resultDamage.ToString());
			systemLog.AddLogValue("Damage.Physical", physicalDamage.ToString());
			systemLog.AddLogValue("Damage.Magical", magicalDamage.ToString());
			systemLog.AddLogValue("Damage.Reflection", reflectionDamage.ToString());
			systemLog.AddLogValue("Damage.ReflectedCount", reflectedCount.ToString());
		}

		#endregion
	}
}
