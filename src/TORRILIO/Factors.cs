using System;
using System.Collections.Generic;
using System.Linq;
using NorneFen.GDK;
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
    // the content defined by the designer
    [Serializable]
    public class FactorValues : ObjectSpawnerGeneric_NM<FactorValue>
    {
        // what Factor is applied
        public List<Factor>     factors = new List<Factor>();

        // for retrival
        [NonSerialized]
        List<FactorValue>   mFactorValues = new List<FactorValue>();

        // get a factor value
        public float factorValue
        {
            // Rolls a new value on every read, so two reads can differ. The shared list is cleared
            // first so only this roll is in it. Entry 0 is read directly, so this throws if
            // DiceCount added nothing.
            get
            {
                mFactorValues.Clear();
                DiceCount(mFactorValues, 1, true);
                return mFactorValues[0].factorValue;
            }
        }

        /// <summary>
        /// One FactorValues entry can serve several Factors. When a Factor is listed in more than
        /// one entry, FactorSpawner uses the first in its list.
        /// </summary>
        public bool IsProper(Factor factor)
        {
            return factors.Contains(factor);
        }

        /// <summary>
        /// With no spawn data both come back 0. Otherwise they start at the opposite extremes so
        /// the first entry sets both; values 3, 7, 5 give min 3 and max 7.
        /// </summary>
        public void GetMinMax(out float min, out float max)
        {
            min = 0f;
            max = 0f;
            if (spawnDataCount == 0)
                return;

            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < spawnDataList.Count; i++)
            {
                if (min > spawnDataList[i].factorValue)
                    min = spawnDataList[i].factorValue;
                if (max < spawnDataList[i].factorValue)
                    max = spawnDataList[i].factorValue;
            }
        }
    }

    // the factor spawner that shakes the factor
    public class FactorSpawner : MonoBehaviour
    {
        // the factor counts that will be spawned
        [AdvancedList("", true)]
        public List<FactorCounts>    factorCounts = new List<FactorCounts>();

        // the factor rates that will be spawned
        [AdvancedList("", true)]
        public List<FactorRates>    factorRates = new List<FactorRates>();

        // the factor values from factor rate
        [AdvancedList("", true)]
        public List<FactorValues>    factorValues = new List<FactorValues>();

        // for private retrival
        List<Factor>    mFactorList = new List<Factor>();

        // dice the factors
        public bool DiceFactor(ItemGrade grade, int level, IFactorContainer factorContainer, Action<Factor, float> onSpawnFactor = null)
        {
            // find factor count to spawn
            int factorCount = 0;
            // The first entry that accepts this grade and level wins, so list order decides when
            // several entries accept the same pair.
            for (int i = 0; i < factorCounts.Count; i++)
            {
                if (true == factorCounts[i].IsProper(grade, level))
                {
                    factorCount = factorCounts[i].factorCount;
                    break;
                }
            }
            // No matching entry, or one whose count is 0, means nothing is rolled and the
            // container is left untouched.
            if (factorCount == 0)
                return false;

            // spawn it!
            mFactorList.Clear();

            // find proper factor rates
            FactorRates rates = GetFactorRates(grade, level);
            // No rate table for this grade and level: return before anything is written to the
            // container.
            if (rates == null)
                return false;

            // spawn factor count of factor
            rates.GetFactors(factorCount, mFactorList);

            // get actual value of factors, and adjust it
            for (int i = 0; i < mFactorList.Count; i++)
            {
                // find value of it
                float value = GetValue(mFactorList[i]);
                // A value of 0 is neither stored nor reported; GetValue also returns 0 for a
                // Factor with no FactorValues entry. Other values are added to the current value,
                // so a Factor picked twice, or a repeated call, stacks. The method still returns
                // true if every value was 0.
                if (value != 0f)
                {
                    // add it into container
                    factorContainer.SetValue(mFactorList[i], factorContainer.GetValue(mFactorList[i]) + value);

                    // inform to invoker
                    if (onSpawnFactor != null)
                        onSpawnFactor(mFactorList[i], value);
                }
            }

            // success
            return true;
        }

        // get factor rates for grade and level
        public FactorRates GetFactorRates(ItemGrade grade, int level)
        {
            // The first match wins; null when no entry accepts this grade and level.
            for (int i = 0; i < factorRates.Count; i++)
            {
                if (true == factorRates[i].IsProper(grade, level))
                {
                    return factorRates[i];
                }
            }
            return null;
        }

        // get min-max range that the factor can appears
        public void GetMinMax(Factor factor, out float min, out float max)
        {
            min = 0f;
            max = 0f;
            // Uses the same first-match rule as GetValue, so the reported range belongs to the
            // entry that rolls come from. With no entry, both stay 0.
            for (int i = 0; i < factorValues.Count; i++)
            {
                if (false == factorValues[i].IsProper(factor))
                    continue;
                // yes, is is target. retrieves a min and max
                factorValues[i].GetMinMax(out min, out max);
                break;
            }
        }

        // get factor value from defined value list
        float GetValue(Factor factor)
        {
            // Returns 0 when no entry lists the Factor, which DiceFactor treats as nothing to
            // apply.
            for (int i = 0; i < factorValues.Count; i++ )
            {
                if (factorValues[i].IsProper(factor))
                {
                    return factorValues[i].factorValue;
                }
            }
            return 0;
        }        
    }
}
