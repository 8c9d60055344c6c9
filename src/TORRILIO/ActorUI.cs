/*
 * Floating per-actor UI that decides, from the local player's point of view, which of the HP bar,
 * name and debug text to show. RefreshUI stores its visibility decision in mNeedVisible. It runs
 * at start and whenever debug mode changes, through an AppManager subscription added at start or
 * cache reuse and removed on return or destruction. Each frame, Update keeps the object shown
 * while it is needed or while damage popups remain, and refreshes the hunger and aggro bars.
 * PlayDamage spawns signed damage popups.
 */
using UnityEngine;
using NorneFen;
using UnityEngine.UI;

namespace TORRILIO
{
    public class ActorUI : NorneFen.GDK.ActorUI
    {
        public GameObject hpBar = null;
        public GameObject nameText = null;
        public GameObject debugString = null;
        public Slider hpSlider = null;
        public Slider aggroBar = null;
        public Slider hungerBar = null;
        /// <summary>
        /// Whether RefreshUI wants the UI shown; Update combines it with pending popups.
        /// </summary>
        bool mNeedVisible = false;

        new public Actor actor { get { return base.actor as Actor; } }
        [DataObservable]
        public Character character { get { return actor ? actor.character : null; } }
        [DataObservable]
        public Structure structure { get { return actor ? actor.structure : null; } }
        [DataObservable]
        public PlayerController playerController { get { return character ? character.playerController : null; } }

        protected override void Start()
        {
            base.Start();
            AppManager.onChangeDebug.Add(OnChangeDebug);
            RefreshUI();
        }

        protected virtual void InstantiateFromCache()
        {
            AppManager.onChangeDebug.Add(OnChangeDebug);
        }

        protected virtual void OnReturnToCache()
        {
            AppManager.onChangeDebug.Remove(OnChangeDebug);
        }

        protected virtual void OnDestroy()
        {
            AppManager.onChangeDebug.Remove(OnChangeDebug);
        }

        /// <summary>
        /// Keeps the object active while popups remain under popupParent. Once it is inactive Unity
        /// stops calling Update, so only RefreshUI or PlayDamage turns it back on.
        /// </summary>
        protected virtual void Update()
        {
            bool meshActive = mNeedVisible || popupParent.childCount > 0;
            if (gameObject.activeSelf != meshActive)
            {
                gameObject.SetActive(meshActive);
            }

            if(meshActive)
            {
                UpdateHunger();
                UpdateAggroBar();
            }
        }

        protected virtual void OnChangeDebug()
        {
            RefreshUI();
        }

        protected override void OnChangeActor(NorneFen.GDK.ActorBase oldActor)
        {
            base.OnChangeActor(oldActor);
        }

        void UpdateHunger()
        {
            Pet pet = character as Pet;
            if(!pet)
            {
                return;
            }

            if(!hungerBar)
            {
                return;
            }

            if(hungerBar.value != pet.petHunger)
            {
                hungerBar.value = pet.petHunger;
            }
        }

        /// <summary>
        /// Shows how much aggro this character holds toward the local player, as a fraction of its
        /// own max HP: 250 aggro with 1000 max HP gives 0.25. The bar hides at zero.
        /// </summary>
        void UpdateAggroBar()
        {
            if(!character)
            {
                return;
            }
            Character selfCharacter = D.selfCharacter;

            if (!aggroBar || !selfCharacter)
            {
                return;
            }

            float aggroPoint = character.aggroList.GetAggroPoint(selfCharacter.instanceId);
            float targetValue = aggroPoint / character.pointContainer.MaxHP;
            if (aggroBar.value != targetValue)
            {
                aggroBar.value = targetValue;
            }
            if(aggroBar.gameObject.activeSelf != (targetValue != 0))
            {
                aggroBar.gameObject.SetActive((targetValue != 0));
            }
        }

        /// <summary>
        /// Decides visibility: with no character the UI is always wanted, and with no local player
        /// it is hidden. HP shows for the local player's target or clicked actor, its own pet and
        /// itself. Other players always show their name but show HP only when in PK with the local
        /// player. Debug mode forces HP on.
        /// </summary>
        public override void RefreshUI()
        {
            base.RefreshUI();

            if(!character)
            {
                mNeedVisible = true;
                return;
            }

            Character _selfCharacter = D.selfCharacter;
            if(!_selfCharacter)
            {
                mNeedVisible = false;
                if (gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                }
                return;
            }

            // From here on the local player character is assumed present. The earlier guard
            // ensures this.
            PlayerController selfPlayerController = _selfCharacter.playerController;
            Pet pet = character as Pet;
            bool isHPEnabled = selfPlayerController.targetActor == character.actor || selfPlayerController.clickedActor == character.actor;
            if (pet && pet.owner == _selfCharacter)
            {
                isHPEnabled = true;
            }
            bool isNameEnabled = isHPEnabled;
            if (_selfCharacter == character)
            {
                isHPEnabled = true;
            }
            else if (character.isPlayer)
            {
                isNameEnabled = true;
                isHPEnabled = selfPlayerController.IsPKingWith(character.playerController);
            }

            bool useDebugString = false;
            if (AppManager.debugMode)
            {
                string _debugString = character.debugString;
                if (!string.IsNullOrEmpty(_debugString))
                {
                    useDebugString = true;
                }
                isHPEnabled = true;
            }

            if (hpBar && isHPEnabled != hpBar.activeSelf)
            {
                hpBar.SetActive(isHPEnabled);
            }

            if (useDebugString)
            {
                mNeedVisible = true;

                if (debugString && !debugString.activeSelf)
                {
                    debugString.SetActive(true);
                }
            }
            else
            {
                // Without debug text, a PK target stays visible even when its HP is hidden, and
                // any dead character is hidden.
                if(character.playerController && _selfCharacter.playerController.pkTarget == character.playerController)
                {
                    mNeedVisible = true;
                }
                else
                {
                    mNeedVisible = isHPEnabled;
                }
                if (character.status == CharacterStatus.Dead)
                {
                    mNeedVisible = false;
                }

                if (debugString && debugString.activeSelf)
                {
                    debugString.SetActive(false);
                }
            }

            // The name is only updated while visible; while hidden it keeps its last state.
            if (mNeedVisible)
            {
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
                if (nameText && isNameEnabled != nameText.activeSelf)
                {
                    nameText.SetActive(isNameEnabled);
                }
            }

            if(hpSlider && actor && hpSlider.value != actor.character.pointContainer.HPRate)
            {
                hpSlider.value = actor.character.pointContainer.HPRate;
            }
        }

        /// <summary>
        /// Spawns a damage popup under popupParent, activating the UI so it appears. The sign is
        /// flipped for display: damage 12.7 shows -12, healing -5 shows +5 and 1234 shows -1,234.
        /// Values between -1 and 1 become ±1, so 0.3 shows -1 rather than zero. useBracket wraps
        /// the text, e.g. (-12).
        /// </summary>
        public void PlayDamage(Character attacker, UIDamage uiDamage, float damage, bool isMagical = false, bool useBracket = false)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if(damage > 0 && damage < 1)
            {
                damage = 1;
            }
            else if(damage < 0 && damage > -1)
            {
                damage = -1;
            }
            
            string damageString = useBracket 
                ? StringBuilderExtensions.Concat("(", ((int)(-damage)).ToString("+#,##0;-#,##0"), ")")
                : ((int)(-damage)).ToString("+#,##0;-#,##0");
            UIDamage damageUI = uiDamage.PlayClone(damageString, popupParent, -1.0f) as UIDamage;
            if(damageUI)
            {
                damageUI.isMagical = isMagical;
            }
        }

        [DataFunction]
        public void OnClickStructure()
        {
            if(structure)
            {
                structure.OnClicked();
            }
        }
    }
}
