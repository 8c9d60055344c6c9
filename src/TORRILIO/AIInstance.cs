using UnityEngine;

using NorneFen;
using NorneFen.GDK.AI;

namespace TORRILIO
{
    /// <summary>
    /// Runs a character controller's AI. The target it works on is the controller's target, and
    /// the game-side AI gets an UpdateInstance call every frame while it plays.
    /// </summary>
    public class AIInstance : AIInstanceBase
    {
        CharController mController;

        public CharController controller
        {
            get
            {
                if (!mController)
                    mController = GetComponentInParent<CharController>();
                return mController;
            }
        }

        public CharacterActor targetActor
        {
            get { return controller ? controller.targetActor : null; }
            set
            {
                if (controller)
                    controller.targetActor = value;
            }
        }

        protected override void Update()
        {
            base.Update();

            var ai = fsm as AI;
            if (isPlaying && ai)
                ai.UpdateInstance(this);
        }
    }
}
