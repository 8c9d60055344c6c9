/*
 * Scene-bound map that takes heights from the loaded scene's resources.
 */
using System;

using UnityEngine;

namespace NorneFen.GDK
{
    public class SceneMap : Map
    {
        [NonSerialized]
        public Scene scene;

        public override bool GetHeight(Vector3 position, out float height)
        {
            // Falls back to the base Map height when the scene is unset, not loaded, or has no
            // resources.
            if(this.scene && this.scene.isLoaded && 
                this.scene.sceneRes)
            {
                return this.scene.sceneRes.GetHeight(position, out height);
            }

            return base.GetHeight(position, out height);
        }
    }
}
