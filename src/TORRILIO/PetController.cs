/*
 * Sets up a pet's actor as an untargetable pet, starts it in its idle animation with full points,
 * and places it near its owner when play begins. In OnPlayGame the pet is not moved if it has no
 * owner or pet item, if that item is not equipped, or if the owner's scene is a town. Otherwise it
 * picks a random scene position around the owner and moves the pet there.
 */
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
    public class PetController : CharController
    {
        protected override void Awake()
        {
            base.Awake();

            // These are set after base.Awake, so they are the values in place once the base setup
            // is done.
            actor.actorType = ActorType.Pet;
            actor.unTargettable = true;
        }

        override protected void Start()
        {
            base.Start();

            if (actor.actorRes && actor.actorRes.actorAnimator)
            {
                actor.actorRes.actorAnimator.OnIdle();
            }

            character.pointContainer.SetFull();
        }

        protected override void OnReturnToCache()
        {
            base.OnReturnToCache();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        protected override void OnPlayGame()
        {
            base.OnPlayGame();

            // The character is expected to be a Pet here, since pet is used below without a null
            // check.
            Pet pet = character as Pet;
            if (!pet.owner || !pet.petItem)
                return;

            if (pet.petItem && !pet.petItem.isEquipped)
                return;

            if (pet.owner.actor.scene && pet.owner.actor.scene.sceneOptions.isTown)
                return;

            if (!actor.scene || !actor.scene.sceneRes)
            {
                LogMon.LogError("PetController.OnPlayGame() error : Pet (" + pet.debugInfo + ") has no scene !!!", null);
                return;
            }

            // The owner's position and 3f are passed to the scene's random position lookup. With a
            // path mover the move goes through Warp; without one the position is set directly.
            Vector3 warpPosition = actor.scene.sceneRes.GetRandomPosition(pet.owner.position, 3f);
            if (character.pathMover)
            {
                character.pathMover.Warp(warpPosition);
            }
            else
            {
                character.position = warpPosition;
            }
        }
    }
}
