/*
 * Per-actor visual resource that drives hit feedback and effects. OnDamage briefly lights the
 * weapon trail, and OnDamaged flashes a hit tint on the cached materials; Update fades both each
 * frame. UpdateMaterials must run first, or PlayDamagedShader has no materials to tint. Level and
 * scene effects are spawned into fxSlots and tracked, then destroyed when the object returns to
 * the cache or is destroyed. Item-count changes toggle attached objects, and the typed accessors
 * expose the owning Actor's character, item, structure and scene resource, each null when no actor
 * is set.
 */
using NorneFen;
using NorneFen.FX;
using NorneFen.GDK;
using NorneFen.Util;
using Xft;
using System.Collections.Generic;
using UnityEngine;

namespace TORRILIO
{
    public class ActorRes : ActorResBase
    {
        public const int MAX_UI_DEPTH = 10;

        /// <summary>
        /// Excluded from Unity serialization, so any value assigned here is not saved with the
        /// object.
        /// </summary>
        [System.NonSerialized]
        public ActorRes prefab = null;
        public AnimEvent animEvent = null;
        public UIDamage damageNormal = null;
        public UIDamage damageCritical = null;
        public UIDamage damageMiss = null;
        public UIDamage damagedNormal = null;
        public UIDamage damagedCritical = null;
        public UIDamage damagedMiss = null;
        public UIDamage damagedPoison = null;
        public FXSet damageNormalFX = null;
        public FXSet damageCriticalFX = null;
        public FXSet damagedNormalFX = null;
        public FXSet damagedCriticalFX = null;
        public FXSet levelUpFX = null;
        /// <summary>
        /// Fallback parent for PlayFX when fxSlots is not set.
        /// </summary>
        public Transform damageParent = null;
        public Tweener damagedTweener = null;
        /// <summary>
        /// Colour used for this actor's hits. Awake seeds it from the weapon trail, and
        /// UpdateMaterials replaces it with the right-hand item's colour or _damageColor.
        /// </summary>
        public Color damageColor = Color.white;
        public XWeaponTrail xWeaponTrail = null;
        /// <summary>
        /// Seconds the weapon trail stays lit after OnDamage; Update counts it down and stops the
        /// trail when it reaches zero.
        /// </summary>
        float mWeaponTrailLeft = 0.0f;
        public Dissolve dissolve = null;
        public FXSet dissolveFX = null;
        public SkinnedMeshRenderer dissolveRenderer = null;
        public Projectile attackProjectile = null;
        public bool ignoreMeshRenderer = false;
        public AudioClip audioDamage = null;
        public AudioClip audioDamaged = null;
        public AudioClip audioDead = null;

        /// <summary>
        /// Each flag carries an EditorButton attribute naming one of the methods below.
        /// </summary>
        [EditorButton("ActivateTrail")]
        public bool activateTrail = false;
        [EditorButton("StopTrail")]
        public bool stopTrail = false;
        [EditorButton("DeactivateTrail")]
        public bool deactivateTrail = false;
        [EditorButton("SetupDissolveRenderer")]
        public bool setupDissolveRenderer = false;
        [EditorButton("TestProjectile")]
        public bool testProjectile = false;

        /// <summary>
        /// Serialized fallback for damageColor, used when there is no right-hand item with its own
        /// resource.
        /// </summary>
        [SerializeField]
        Color _damageColor = Color.white;

        [System.Serializable]
        public class ItemCountTogger
        {
            /// <summary>
            /// Inclusive item-count bounds, with x as the lower and y as the upper limit; e.g. (1,
            /// 5) shows the object for counts 1 through 5.
            /// </summary>
            public Vector2 countRange = Vector2.zero;
            public GameObject gameObject = null;
        }
        /// <summary>
        /// Indexed by level in PlayLevelFx; a null entry means no effect for that level.
        /// </summary>
        public List<FXSet> levelFxList = new List<FXSet>();
        public List<ItemCountTogger> itemCountTogglers = new List<ItemCountTogger>();

        public FXSet levelFx { get; private set; }

        [DataObservable]
        new public Actor actor { get { return base.actor as Actor; } }
        [DataObservable]
        public Character character { get { return actor ? actor.character : null; } }
        [DataObservable]
        public Item item { get { return actor ? actor.item : null; } }
        [DataObservable]
        public Structure structure { get { return actor ? actor.structure : null; } }
        [DataObservable]
        public SceneRes sceneRes { get { return actor ? actor.sceneRes : null; } }

        /// <summary>
        /// Shared shader property handles for the hit flash: _HitScale fades from 1 to 0 and
        /// _HitColor carries the damage colour.
        /// </summary>
        public static ShaderPropertyId hitScaleProperty = new ShaderPropertyId("_HitScale");
        public static ShaderPropertyId hitColorProperty = new ShaderPropertyId("_HitColor");

        public void ActivateTrail()
        {
            if(xWeaponTrail)
            {
                xWeaponTrail.Activate();
            }
        }

        /// <summary>
        /// Fades the trail out over half a second instead of cutting it off.
        /// </summary>
        public void StopTrail()
        {
            if(xWeaponTrail)
            {
                xWeaponTrail.StopSmoothly(0.5f);
            }
        }

        public void DeactivateTrail()
        {
            if(xWeaponTrail)
            {
                xWeaponTrail.Deactivate();
            }
        }

        /// <summary>
        /// Picks the skinned renderer with the largest bounds volume as the ash emitter and gives
        /// every resource renderer its own Dissolve. Volume is size.x*y*z, so a 1x2x0.5 box scores
        /// 1 and loses to a 1x1x1.5 box scoring 1.5.
        /// </summary>
        public void SetupDissolveRenderer()
        {
            if(!dissolve)
            {
                dissolve = GetComponent<Dissolve>();
            }

            // Starts below any real volume, so the first skinned renderer always wins its
            // comparison.
            float maxSize = float.MinValue;
            
            for(int i=0; i<resourceRenderers.Count; ++i)
            {
                Bounds bounds = resourceRenderers[i].bounds;
                float size = bounds.size.x * bounds.size.y * bounds.size.z;
                SkinnedMeshRenderer skinnedRenderer = resourceRenderers[i] as SkinnedMeshRenderer;
                if(maxSize < size && skinnedRenderer)
                {
                    // Only skinned renderers are picked, so a larger non-skinned renderer keeps
                    // the earlier pick.
                    dissolveRenderer = skinnedRenderer;
                    maxSize = size;
                }

                // A renderer without a Dissolve gets one copied from the root component's
                // settings, and each component is pointed at its own renderer. With no root
                // Dissolve, only renderers that already have one are updated.
                Dissolve rendererDissolve = resourceRenderers[i].GetComponent<Dissolve>();
                if(dissolve && !rendererDissolve)
                {
                    rendererDissolve = resourceRenderers[i].gameObject.AddComponent<Dissolve>();
                    rendererDissolve.CopyFrom(dissolve);
                }
                if(rendererDissolve)
                {
                    rendererDissolve.renderer = resourceRenderers[i];
                }
            }
        }

        /// <summary>
        /// Plays the attack projectile from fxSlots, passing ten units along world forward as the
        /// third argument; does nothing when no projectile is set.
        /// </summary>
        public void TestProjectile()
        {
            if(!attackProjectile)
            {
                return;
            }

            attackProjectile.PlayClone(fxSlots, null, Vector3.forward * 10.0f);
            return;
        }

        protected override void Awake()
        {
            base.Awake();
            // Missing references are looked up on the same GameObject, so serialized values take
            // precedence.
            if (!damagedTweener)
            {
                damagedTweener = GetComponent<Tweener>();
            }
            if(!dissolve)
            {
                dissolve = GetComponent<Dissolve>();
            }
            // The trail starts hidden, and its colour seeds damageColor until UpdateMaterials
            // replaces it.
            if(xWeaponTrail)
            {
                xWeaponTrail.Deactivate();
                damageColor = xWeaponTrail.MyColor;
            }
        }

        protected override void Start()
        {
            base.Start();
            if(!Application.isPlaying)
            {
                return;
            }
            // AnimEvent is added to the animator's GameObject because Unity delivers animation
            // events to components there; outside play mode nothing is added.
            if(!animEvent && actorAnimator && actorAnimator.animator)
            {
                animEvent = actorAnimator.animator.gameObject.AddComponent<AnimEvent>();
            }
        }

        /// <summary>
        /// Destroys the level effect and every tracked scene effect through the object cache.
        /// Unlike OnReturnToCache, it does not reset levelFx, since the object itself is going
        /// away.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if(levelFx)
            {
                ObjectCacheManager.Destroy(levelFx.gameObject);
            }

            for (int i = 0; i < mSceneFxList.Count; ++i)
            {
                if(mSceneFxList[i])
                {
                    ObjectCacheManager.Destroy(mSceneFxList[i].gameObject);
                }
            }
            mSceneFxList.Clear();
        }

        protected override void OnReturnToCache()
        {
            base.OnReturnToCache();

            // levelFx is cleared so a reused instance does not keep a reference to the destroyed
            // effect.
            if (levelFx)
            {
                ObjectCacheManager.Destroy(levelFx.gameObject);
                levelFx = null;
            }

            for (int i = 0; i < mSceneFxList.Count; ++i)
            {
                if(mSceneFxList[i])
                {
                    ObjectCacheManager.Destroy(mSceneFxList[i].gameObject);
                }
            }
            mSceneFxList.Clear();
        }

        /// <summary>
        /// Runs the hit-flash fade, then counts down the trail timer. The trail is stopped once, on
        /// the frame the timer crosses zero, and clamping to zero keeps the check false afterwards.
        /// </summary>
        protected virtual void Update()
        {
            UpdateShader();
            if(xWeaponTrail && mWeaponTrailLeft > 0)
            {
                mWeaponTrailLeft -= Time.deltaTime;
                if (mWeaponTrailLeft <= 0)
                {
                    mWeaponTrailLeft = 0;
                    xWeaponTrail.StopSmoothly(0.2f);
                }
            }
        }

        /// <summary>
        /// Plays the dissolve effect, passing OnPreDissolveAsh, which receives the spawned FXBase
        /// and reconfigures its particle systems.
        /// </summary>
        public void DissolveToAsh()
        {
            if(dissolveFX)
            {
                dissolveFX.PlayClone(fxSlots, OnPreDissolveAsh);
            }
        }

        /// <summary>
        /// Walks every particle system under the spawned instance, inactive ones included.
        /// Skinned-mesh emitters are rebound to dissolveRenderer, and circle emitters take the
        /// actor's radius. Does nothing without a dissolveRenderer or when the effect is not a
        /// particle-system effect.
        /// </summary>
        void OnPreDissolveAsh(FXBase fx)
        {
            if(!dissolveRenderer)
            {
                return;
            }

            FXParticleSystem psfx = fx as FXParticleSystem;
            if(!psfx || !psfx.psInstance)
            {
                return;
            }

            mTempParticleSystems.Clear();
            psfx.psInstance.GetComponentsInChildren(true, mTempParticleSystems);
            for(int i=0; i<mTempParticleSystems.Count; ++i)
            {
                ParticleSystem ps = mTempParticleSystems[i];
                if(!ps)
                {
                    continue;
                }
                // ShapeModule is a struct, but setting its properties writes through to the
                // particle system, so no reassignment is needed.
                ParticleSystem.ShapeModule shape = ps.shape;
                if(shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
                {
                    shape.skinnedMeshRenderer = dissolveRenderer;
                }
                else if(shape.shapeType == ParticleSystemShapeType.Circle)
                {
                    shape.radius = radius;
                }
            }
        }

        /// <summary>
        /// Scratch list reused by OnPreDissolveAsh and cleared before each fill.
        /// </summary>
        List<ParticleSystem> mTempParticleSystems = new List<ParticleSystem>();

        /// <summary>
        /// Each hit lights the trail and resets its timer to 0.2 s, so hits closer together than
        /// that keep it lit continuously; Update stops it smoothly after the last one.
        /// </summary>
        public virtual void OnDamage(Character target, ref Damage damage)
        {
            if(xWeaponTrail)
            {
                xWeaponTrail.Activate();
                mWeaponTrailLeft = 0.2f;
            }
        }

        /// <summary>
        /// Starts the hit flash in the damage's colour; it only reaches materials already collected
        /// by UpdateMaterials.
        /// </summary>
        public virtual void OnDamaged(Character attacker, ref Damage damage)
        {
            PlayDamagedShader(ref damage);
        }

        public void OnClickUI()
        {
            if (!actor)
            {
                return;
            }

            if (actor.structure)
            {
                actor.structure.OnClicked();
            }
        }

        /// <summary>
        /// Spawns fx at the best available anchor: fxSlots first, then damageParent (attached only
        /// when attach is set), otherwise the actor's root offset upward by half its scaled height.
        /// The scale goes to OnPrePlayFX through mTempScale, and the root-transform branch does not
        /// pass that callback. The rotation is applied afterwards when an instance comes back.
        /// </summary>
        public void PlayFX(FXSet fx, Quaternion rotation, bool attach = false, float scale = 1.0f)
        {
            FXSet instance = null;
            mTempScale = scale;
            if (fxSlots)
            {
                instance = fx.PlayClone(fxSlots, OnPrePlayFX);
            }
            else if (damageParent)
            {
                instance = fx.PlayClone(damageParent, attach, Vector3.zero, Quaternion.identity, OnPrePlayFX);
            }
            else
            {
                // E.g. a scaledHeight of 2 places the effect 1 unit above the root.
                Vector3 offset = Vector3.up * actor.scaledHeight / 2.0f;
                instance = fx.PlayClone(actor.rootTransform, true, offset, Quaternion.identity);
            }

            if (instance)
            {
                instance.transform.rotation = rotation;
            }
        }

        public void PlayFX(FXSet fx)
        {
            PlayFX(fx, Quaternion.identity);
        }

        /// <summary>
        /// Scales particle size only for particle-system effects and only when a non-default scale
        /// was requested; e.g. 1.5 enlarges particles by half.
        /// </summary>
        void OnPrePlayFX(FXBase fxBase)
        {
            if(mTempScale == 1.0f)
            {
                return;
            }
            FXParticleSystem ps = fxBase as FXParticleSystem;
            if(ps)
            {
                ps.ScaleParticleSize(mTempScale);
            }
        }

        /// <summary>
        /// Written by PlayFX just before each spawn and read by OnPrePlayFX.
        /// </summary>
        float mTempScale = 0.0f;

        /// <summary>
        /// Stops the level effect without destroying it and drops the reference.
        /// </summary>
        public void ClearLevelFx()
        {
            if (levelFx)
            {
                levelFx.Stop(false);
            }
            levelFx = null;
        }

        /// <summary>
        /// Replaces any current level effect with levelFxList[level]. An out-of-range index or an
        /// empty slot, e.g. level 3 in a three-item list, leaves no level effect. The clone is
        /// moved to this actor's layer.
        /// </summary>
        public void PlayLevelFx(int level)
        {
            ClearLevelFx();

            if (level < 0 || level >= levelFxList.Count || !levelFxList[level])
            {
                return;
            }

            levelFx = levelFxList[level].PlayClone(fxSlots);
            Generic.SetLayer(levelFx.transform, gameObject.layer);
        }

        /// <summary>
        /// Scene effects currently spawned for this actor; RefreshSceneFX destroys and rebuilds
        /// them, and they are also destroyed on cache return or destruction.
        /// </summary>
        List<FXSet> mSceneFxList = new List<FXSet>();
        /// <summary>
        /// Rebuilds the per-scene monster effects. Old ones are destroyed first, the scene defaults
        /// to the actor's own, and effects spawn only for monsters unless force is set. Boss
        /// monsters always use the boss list, whatever isSceneBoss was passed in.
        /// </summary>
        public void RefreshSceneFX(Scene scene = null, bool force = false, bool isSceneBoss = false)
        {
            for (int i = 0; i < mSceneFxList.Count; ++i)
            {
                if(mSceneFxList[i])
                {
                    ObjectCacheManager.Destroy(mSceneFxList[i].gameObject);
                }
            }
            mSceneFxList.Clear();

            if (!scene)
            {
                if(!actor || !actor.scene)
                {
                    return;
                }
                scene = actor.scene;
            }

            if(character && character.monsterController && character.monsterController.isBoss)
            {
                isSceneBoss = true;
            }

            if(scene && scene.spawnManager && 
                (force || (character && character.isMonster)))
            {
                List<FXSet> fxs = isSceneBoss ? scene.spawnManager.sceneBossMonsterFxPrefabList : scene.spawnManager.monsterFxPrefabList;
                for(int i=0; i<fxs.Count; ++i)
                {
                    if(fxs[i])
                    {
                        mSceneFxList.Add(fxs[i].PlayClone(fxSlots));
                    }
                }
            }
        }

        /// <summary>
        /// Notifies data observers of the new scene resource, then rebuilds scene effects for the
        /// new scene.
        /// </summary>
        protected override void OnChangeScene(NorneFen.GDK.Scene oldScene)
        {
            base.OnChangeScene(oldScene);
            this.UpdateData("sceneRes", sceneRes);
            RefreshSceneFX();
        }

        /// <summary>
        /// Moves the item-count subscription from the previous actor's item to the new one, then
        /// syncs the togglers at once with a zero delta.
        /// </summary>
        protected override void OnChangeActor(NorneFen.GDK.ActorBase _oldActor)
        {
            base.OnChangeActor(_oldActor);
            Actor oldActor = _oldActor as Actor;
            if(oldActor && oldActor.item)
            {
                oldActor.item.onChangeItemCount.Remove(OnChangeItemCount);
            }
            if(actor && actor.item)
            {
                actor.item.onChangeItemCount.Add(OnChangeItemCount);
                OnChangeItemCount(actor.item, 0);
            }
        }

        /// <summary>
        /// Enables each toggler whose inclusive range contains the current count and disables the
        /// rest, writing only states that change. With range (1, 5), a count of 5 gives active and
        /// 6 gives inactive. The delta is not used.
        /// </summary>
        void OnChangeItemCount(NorneFen.GDK.Item _item, int delta)
        {
            for (int i = 0; i < itemCountTogglers.Count; ++i)
            {
                ItemCountTogger togger = itemCountTogglers[i];
                if (!togger.gameObject)
                {
                    continue;
                }
                bool isActive = (_item.itemCount >= togger.countRange.x && _item.itemCount <= togger.countRange.y);
                if (togger.gameObject.activeSelf != isActive)
                {
                    togger.gameObject.SetActive(isActive);
                }
            }
        }

        /// <summary>
        /// Materials of active MeshRenderers and SkinnedMeshRenderers, filled by UpdateMaterials
        /// and tinted by the hit flash.
        /// </summary>
        List<Renderer> mRenderers = new List<Renderer>();
        List<Material> mMaterials = new List<Material>();
        /// <summary>
        /// Rebuilds the material cache from active child mesh renderers, skipping other renderer
        /// types such as particle renderers. Then it takes damageColor from the right-hand item's
        /// resource, falling back to _damageColor.
        /// </summary>
        public void UpdateMaterials()
        {
            mRenderers.Clear();
            mMaterials.Clear();

            GetComponentsInChildren(false, mRenderers);
            for (int i = 0; i < mRenderers.Count; ++i)
            {
                if(!(mRenderers[i] is MeshRenderer) && !(mRenderers[i] is SkinnedMeshRenderer))
                {
                    continue;
                }

                Material[] materials = mRenderers[i].materials;
                for (int j = 0; j < materials.Length; ++j)
                {
                    mMaterials.Add(materials[j]);
                }
            }

            if(character && character.itemEquipments)
            {
                Item item = character.itemEquipments.GetItem(EquipSlot.RightHand) as Item;
                if (item && item.actor && item.actor.actorRes)
                {
                    damageColor = item.actor.actorRes.damageColor;
                }
                else
                {
                    damageColor = _damageColor;
                }
            }
            else
            {
                damageColor = _damageColor;
            }
        }

        /// <summary>
        /// Seconds of flash left; hitScaleTime is the full fade length.
        /// </summary>
        float mHitScaleTime = 0.0f;
        public float hitScaleTime = 0.2f;
        /// <summary>
        /// Sets every cached material to full hit scale and the damage colour, restarting the fade
        /// timer.
        /// </summary>
        protected void PlayDamagedShader(ref Damage damage)
        { 
            mHitScaleTime = hitScaleTime;
            for(int i=0; i<mMaterials.Count; ++i)
            {
                if(mMaterials[i])
                {
                    mMaterials[i].SetFloat(hitScaleProperty.propertyId, 1.0f);
                    mMaterials[i].SetColor(hitColorProperty.propertyId, damage.damageColor);
                }
            }
        }

        /// <summary>
        /// Fades _HitScale linearly to zero: with hitScaleTime 0.2, after 0.05 s the remaining 0.15
        /// gives 0.75. On the last frame the timer clamps to 0, so exactly 0 is written.
        /// </summary>
        void UpdateShader()
        {
            if(mHitScaleTime > 0)
            {
                mHitScaleTime = Mathf.Max(0, mHitScaleTime - Time.deltaTime);
                float hitScale = mHitScaleTime / hitScaleTime;
                for (int i = 0; i < mMaterials.Count; ++i)
                {
                    if (mMaterials[i])
                    {
                        mMaterials[i].SetFloat(hitScaleProperty.propertyId, hitScale);
                    }
                }
            }
        }
    }
}
