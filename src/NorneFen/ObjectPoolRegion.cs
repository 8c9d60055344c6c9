/*
 * Scopes a pooled object to a using block. The constructor takes one from ObjectPoolManager with
 * an int.MaxValue limit and runs the optional initializer; Dispose returns it.
 */
namespace NorneFen
{
    #region Using
    using System;
    #endregion


    public struct ObjectPoolRegion<T> : IDisposable where T : class, new()
    {
        public T instance { get; private set; }
        

        public ObjectPoolRegion(Action<T> onInitialize)
        {
            this.instance = ObjectPoolManager.New<T>(int.MaxValue);

            if (onInitialize != null)
            {
                onInitialize(this.instance);
            }
        }       

        void IDisposable.Dispose()
        {
            ObjectPoolManager.Return((object)this.instance);
        }
    }

}
