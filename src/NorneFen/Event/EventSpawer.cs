using UnityEngine;
using NorneFen.Util;

namespace NorneFen.Event
{
    /// <summary>
    /// Launches objectToLaunch whenever its toggler switches on; switching off does nothing.
    /// </summary>
    public class EventSpawer : MonoBehaviour, IToggleController
    {
        public EventTogglerBase toggler;
        public bool destroyAfterLaunch;
        public GameObject objectToLaunch;
        public Transform parentTransform;
        public bool useCache = false;

        /// <summary>
        /// Makes this spawner the toggler's controller, so the toggler's switching reaches Toggle
        /// below.
        /// </summary>
        protected virtual void Awake()
        {
            if (toggler)
            {
                toggler.controller = this;
            }//end of if
        }//end of unction Awake

        protected virtual void OnLuanched(GameObject launched)
        {
        }//end of function OnLuanched

        /// <summary>
        /// Nothing is spawned while this object is inactive or has no prefab, but
        /// destroyAfterLaunch still removes it in those cases.
        /// </summary>
        protected virtual void Launch()
        {
            if (gameObject.activeInHierarchy && objectToLaunch)
            {
                GameObject launched = null;

                if(useCache)
                {
                    launched = ObjectCacheManager.instance.Instantiate(objectToLaunch, parentTransform, true);
                }//end of if
                else
                {
                    launched = objectToLaunch.Instantiate(parentTransform, true);
                }//end of if

                // With a parent, the spawned object takes on the parent's layer.
                if (parentTransform)
                {
                    launched.transform.SetLayer(parentTransform.gameObject.layer);
                }//end of if

                OnLuanched(launched);
            }//end of if

            if (destroyAfterLaunch)
            {
                ObjectCacheManager.Destroy(gameObject);
            }//end of if
        }//end of function Launch

        /// <summary>
        /// Always returns true, whatever the state.
        /// </summary>
        public bool Toggle(bool on, Toggler toggler)
        {
            if(on) Launch();
            return true;
        }//end of function Toggle
    }//end of class EventSpawer
}//end of namespace NorneFen.Event
