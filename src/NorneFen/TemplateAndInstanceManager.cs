/*
 * Manager for types that are their own template and instance, so it acts as both the template
 * manager and the instance manager. It creates instances either through ObjectCacheManager or by
 * plain instantiation, depending on useCache.
 */
namespace NorneFen {
    public abstract class TemplateAndInstanceManager<T> : TemplateInstanceManager<T, T>, ITemplateManager where T:UnityEngine.Component, ITemplate<T>, ITemplateInstance<T> {
        public bool useCache;
        
        /// <summary>
        /// Null when the shared base instance is not of this derived type, since the as-cast does
        /// not throw.
        /// </summary>
        public static new TemplateAndInstanceManager<T> instance { get { return TemplateInstanceManager<T, T>.instance as TemplateAndInstanceManager<T>; } }
        public ITemplateManager templateManager { get { return this; } }
        public ITemplateInstanceManagerBase instanceManager { get { return this; } }
        
        protected override T _CreateInstance(T template) {
            if (useCache)
                return ObjectCacheManager.instance.InstantiateComponent(template, null, true);
            return Util.Generic.Instantiate(template);
        }
    }
}
