namespace NorneFen
{
	using System;
	using System.Reflection;

	using UnityEngine;
	using UnityEngine.Events;

	[Serializable]
	public class DataStorageEntry
	{
		/// <summary>
		/// A custom rule receiving the previous and incoming values and returning the one to keep.
		/// </summary>
		public delegate DataStorageValue policyDelegate(DataStorageValue oldValue, DataStorageValue newValue);
		
		public string key;
		public MonoBehaviour dataContainer;
		public string dataName;

		public PropertyInfo propertyInfo;
		public FieldInfo fieldInfo;
		
		public policyDelegate policyCallback;

		/// <summary>
		/// Used only when no policyCallback is set.
		/// </summary>
		public DataStoragePolicy policy = DataStoragePolicy.LastSaved;

		public void Setup()
		{
			if (this.dataContainer != null && !string.IsNullOrEmpty(this.dataName))
			{
				// Looks up both a property and a field by dataName; either lookup can come back
				// null.
				this.propertyInfo = this.dataContainer.GetType().GetProperty(this.dataName);
				this.fieldInfo = this.dataContainer.GetType().GetField(this.dataName);
			}
		}

		public DataStorageValue ApplyPolicy(DataStorageValue oldValue, DataStorageValue newValue)
		{
			// An invalid side always loses; if both are invalid, newValue is returned.
			if (!oldValue.isValid)
				return newValue;
			
			if (!newValue.isValid)
				return oldValue;
			
			// A callback replaces the built-in policies entirely, but only after both values pass
			// the validity checks.
			if (this.policyCallback != null)
			{
				return this.policyCallback(oldValue, newValue);
			}
			else
			{
				switch (this.policy)
				{
				// Example: old time 100 and new time 120 returns the new value; a tie keeps the
				// old one.
				case DataStoragePolicy.LastSaved:
					// 최근에 저장된 것으로 처리
					if (oldValue.time < newValue.time)
						return newValue;
					break;
				// Compares the number fields; equal numbers keep the old value, as in MinValue.
				case DataStoragePolicy.MaxValue:
					// 큰 수치의 데이터를 적용
					if (oldValue.number < newValue.number)
						return newValue;
					break;
				case DataStoragePolicy.MinValue:
					// 작은 수치의 데이터를 적용
					if (oldValue.number > newValue.number)
						return newValue;
					break;
				}
			}
			
			return oldValue;
		}

		public void ApplyValue(DataStorageValue value)
		{
		}
	}
}
