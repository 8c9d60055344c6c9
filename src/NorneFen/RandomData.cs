/*
 * Picks items from a list at random in proportion to their weights, which subclasses can compute
 * by overriding _weight.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace NorneFen
{
	///	<summary>
	///	Random data.
	/// </summary>
	[System.Serializable]
	public class RandomData
	{
		public		float		weight		= 1;

		public virtual float	_weight		{ get{return weight;} }

		//	########################################
		// 확률 처리 
		//	########################################

		public static List<T>		GetRandomData<T>(List<T> list, int count) where T : RandomData
		{
			var result = new List<T>();

			// 전체 weight를 추려낸다.
			float totalWeight = 0;
			for (int index = 0; index < list.Count; ++index)
				totalWeight += list[index]._weight;

			if (totalWeight == 0)
				return result;

			// Draws count times with replacement, so an item can appear more than once. Each draw
			// takes the first item whose running total reaches the roll: weights 1 and 3 give a
			// total of 4, and a roll of 2.5 passes 1, then reaches 4 at the second item.
			for (int index = 0; index < count; ++index)
			{
				float weightByRandom = Random.Range(0, totalWeight);
				float weightCumulate = 0;

				for (int i = 0; i < list.Count; ++i)
				{
					var item = list[i];
					weightCumulate += item._weight;

					if (weightByRandom <= weightCumulate)
					{
						result.Add(item);
						break;
					}
				}
			}

			return result;
		}
	}
}
