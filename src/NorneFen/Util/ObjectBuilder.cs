/*
 * Extends DataContainer with a reference to an origin builder, a MonoBehaviour root component
 * chosen through a ComponentSelector attribute, and editor-button fields paired with the
 * BuildFromThis and RebuildFromOrigin methods.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

namespace NorneFen.Util
{
	///	<summary>
	///	Object builder.
	/// </summary>
	public class ObjectBuilder : DataContainer
    {
        public ObjectBuilder origin;
        [ComponentSelector(typeof(MonoBehaviour))]
        public MonoBehaviour rootComponent;
        [EditorButton("BuildFromThis")]
        public bool buildFromThis;
        [EditorButton("RebuildFromOrigin")]
        public bool rebuildFromOrigin;

        public void BuildFromThis()
        {
        }

        public void RebuildFromOrigin()
        {
        }
	}
}
