/*
 * Pools Material instances through ObjectPool. _New makes a Material on the shader found by the
 * name "Standard", and _Delete destroys a pooled Material immediately.
 */
namespace NorneFen
{

    using System;
    using UnityEngine;

    public class MaterialPool : ObjectPool<object>
    {
        public MaterialPool()
            : base(10, null, null)
        {
        }

        public override Type objectType
        {
            get { return typeof(Material); }
        }

        protected override object _New()
        {
            return new Material(Shader.Find("Standard"));
        }

        protected override void _Delete(object instance)
        {
            var mat = instance as Material;
            if (mat)
            {
                UnityEngine.Object.DestroyImmediate(mat);
            }
        }

        /// <summary>
        /// Both New overloads create a Material directly without taking one from the pool.
        /// </summary>
        public Material New(Material source)
        {
            return new Material(source);
        }

        public Material New(Shader shader)
        {
            return new Material(shader);
        }
    }

}
