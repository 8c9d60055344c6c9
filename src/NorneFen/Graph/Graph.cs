/*
 * Graphs numeric fields of the elements of an array or list that a component exposes, found
 * through DataDelegate paths. SetupList resolves the list and builds one Value series per
 * ValueData, in the same order. GatherValues then appends a float for each element added since the
 * last read, trimming old samples. While isPlaying, LateUpdate calls GatherValues once every
 * settings.updateTime seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Reflection;

namespace NorneFen.Graph
{
	public class Graph : DataContainer
	{
		[ComponentSelector(typeof(Component))]
		public Component container;

		[Serializable]
		public class ValueData
		{
			public string dataName = string.Empty;
			public string valueDataName = string.Empty;

			public DataDelegate valueDelegate = new DataDelegate();

			public ValueData() { }

			public bool SetupValue(DataDelegate listDelegate)
			{
				if (valueDelegate.Setup(listDelegate.lastItem.elementType, valueDataName) == false)
				{
					LogMon.LogError($"Graph.Value.SetupValue() error : DataDelegate.Setup() failed on ({valueDataName}) !!!");
					return false;
				}
				return true;
			}

			/// <summary>
			/// A null member reads as 0. Other values are converted to float.
			/// </summary>
			public float GetValue(object container)
			{
				var value = valueDelegate.GetValue(container);
				if (value == null)
					return 0f;

				return (Single)Convert.ChangeType(value, typeof(Single));
			}
		}

		[Serializable]
		public class Value
		{
			public string dataName = string.Empty;

			public List<float> valuesList = new List<float>();

			public Vector2 valueRange = Vector2.zero;

			public Value() { }
		}

		public string listDataName = string.Empty;

		public List<ValueData> valueDataList = new List<ValueData>();

		protected NorneFen.Reflection.DataDelegate mListDelegate = new NorneFen.Reflection.DataDelegate();
		object mList;

		[SerializeField]
		List<Value> mValueList = new List<Value>();

		public GraphSettings settings = new GraphSettings();

		public bool isPlaying { get { return mIsPlaying; } }

		private int mCurrentFrame = -1;
		public int currentFrame { get { return mCurrentFrame; } }

		/// <summary>
		/// Returns false when there is no container, the path fails or the member is not an array
		/// or IList. A ValueData whose setup fails only logs, and its series is still added, so
		/// index j in valueDataList and mValueList refers to the same data.
		/// </summary>
		public bool SetupList()
		{
			if (!container)
				return false;

			if (!mListDelegate.Setup(container.GetType(), listDataName))
			{
				LogMon.LogError($"Graph.SetupList() error : DataDelegate.Setup() failed on ({listDataName}) !!!");
				return false;
			}

			var type = mListDelegate.lastItem.elementType;
			if (type == null)
			{
				LogMon.LogError($"Graph.SetupList() error : listDelegate ({listDataName}) is not Array or IList !!!");
				return false;
			}

			mList = mListDelegate.GetValue(container);
			mValueList.Clear();

			foreach (var valueData in valueDataList)
			{
				valueData.SetupValue(mListDelegate);
				var value = new Value();
				value.dataName = valueData.dataName;
				mValueList.Add(value);
			}
			
			return true;
		}

		/// <summary>
		/// mCurrentFrame is the index of the last element read, starting at -1. With mCurrentFrame
		/// 4 and 7 elements, elements 5 and 6 are read and mCurrentFrame becomes 6.
		/// </summary>
		public void GatherValues()
		{
			if (mList == null)
				mList = mListDelegate.GetValue(container);
			
			if (mList == null)
			{
				LogMon.Log("Graph.GatherValues() : List is empty");
				return;
			}

			var addedelements = new List<object>();

			var array = (mList as Array);
			if (array != null)
			{
				LogMon.Log("Graph.GatherValues() : Array length " + array.Length);

				if (array.Length <= mCurrentFrame)
					return;
					
				for (int i = mCurrentFrame + 1; i < array.Length; i++)
					addedelements.Add(array.GetValue(i));

				mCurrentFrame = array.Length - 1;
			}

			// An Array also implements IList, so this block runs for arrays too, but mCurrentFrame
			// has just moved to the end and nothing is added twice.
			var list = (mList as IList);
			if (list != null)
			{
				LogMon.Log("Graph.GatherValues() : List count " + list.Count);
				
				if (list.Count <= mCurrentFrame)
					return;

				for (int i = mCurrentFrame + 1; i < list.Count; i++)
					addedelements.Add(list[i]);

				mCurrentFrame = list.Count - 1;
			}

			if (addedelements.Count == 0)
				return;

			for (int i = 0; i < addedelements.Count; i++)
			{
				var obj = addedelements[i];
				for (int j = 0; j < valueDataList.Count && j < mValueList.Count; j++)
				{
					var value = mValueList[j];
					value.valuesList.Add(valueDataList[j].GetValue(obj));

					// Trimming stops below maxFrameCount, so a maxFrameCount of 100 keeps 99
					// samples. With 0 or less, each series is emptied.
					while (value.valuesList.Count > 0 && value.valuesList.Count >= this.settings.maxFrameCount)
					{
						value.valuesList.RemoveAt(0);	
					}
				}
			}

			LogMon.Log("Graph.GatherValues() : " + addedelements.Count + " values gathered");
		}

		[EditorButton("Play")]
		public bool play;

		public void Play()
		{
			
		}

		[EditorButton("Stop")]
		public bool stop;
		public void Stop()
		{
			
		}

		protected virtual void Awake()
		{
			
		}

		protected virtual void LateUpdate()
		{	
			if (!isPlaying)
				return;

			// Uses unscaled time, so gathering continues when timeScale is 0. With updateTime 0.5
			// and a last gather at 10.0, the next one happens at or after 10.5.
			if (mUpdatedTime + this.settings.updateTime > Time.unscaledTime)
				return;

			mUpdatedTime = Time.unscaledTime;

			GatherValues();
		}

		bool mIsPlaying;
		float mUpdatedTime;
	}

	[Serializable]
	public class GraphSettings
	{
		public float updateTime;
		public int maxFrameCount;
	}
}
