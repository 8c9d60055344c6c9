/*
 * Computes elapsed ticks between two counter readings. A negative difference gets int.MaxValue
 * added, so start 10 and current 5 give 2147483642.
 */
namespace NorneFen
{
    #region Using
    using System.Runtime.CompilerServices;
    #endregion


    public class ObjectPoolUtil
    {
        public static int CalcElapsedTickCount(bool test, int startTickCount, int currentTickCount)
        {
            var elapsedTime = currentTickCount - startTickCount;
            if (elapsedTime < 0)
            {
                elapsedTime += int.MaxValue;
            }
            return elapsedTime;
        }
    }

}
