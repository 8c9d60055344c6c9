/*
 * Pairs a pooled instance with its creation time, time limit and in-use flag.
 */
namespace NorneFen
{
    using UnityEngine;

    public struct ObjectPoolEntry<T>
    {
        public T instance;
        public int creationTime;
        public int timeLimit;
        public bool used;
        
        
        public ObjectPoolEntry(T instance, int creationTime, int timeLimit, bool used)
        {
            this.instance = instance;
            this.creationTime = creationTime;
            this.timeLimit = timeLimit;
            this.used = used;
        }
        public bool IsExpired()
        {
            return !used;
        }
        /// <summary>
        /// An entry counts as expired when unused, or once elapsed time reaches the limit. For
        /// example, limit 100 at elapsed 100 is expired.
        /// </summary>
        public bool IsExpired(int elapsedTime)
        {
            return !used||!(timeLimit > elapsedTime);
        }
    }

}
