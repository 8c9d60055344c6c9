/*
 * Plays a named Animator state each time the object is enabled and, if asked, deactivates the
 * whole object once the current state on layer 0 has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using NorneFen.Util;

namespace NorneFen
{
    public class AnimatorTrigger : MonoBehaviour
    {
        public Animator animator;
        public string stateName;
        public bool playOnEnabled = true;
        public bool disableOnEnd = true;

        protected virtual void Awake()
        {
            if (animator == null)
                animator = GetComponent<Animator>();
        }

        protected virtual void OnEnable()
        {
            if (animator != null && playOnEnabled == true && string.IsNullOrEmpty(stateName) == false)
            {
                // Rebind resets the Animator to its default pose first, so enabling the object
                // again restarts the state from its beginning.
                animator.Rebind();
                animator.Play(stateName);
            }
        }

        protected virtual void Update()
        {
            if (animator != null && disableOnEnd == true)
            {
                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                // normalizedTime counts whole loops, so a looping state also reaches 1 at the end
                // of its first cycle; this reads whatever state is current on layer 0, not only
                // stateName.
                if (stateInfo.normalizedTime >= 1.0f)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
