/*
 * Declares an attribute that marks fields and properties as serializable under optional tags, and
 * the abstract base for storage backends that save and load strings per user and key. Each backend
 * reports flags saying what kind of storage it is.
 */
namespace NorneFen
{
	using System;

	using UnityEngine;

	[AttributeUsage(
		AttributeTargets.Property |
		AttributeTargets.Field)]
	public class DataSerializable : System.Attribute
	{
		public readonly string[] tags;

		public DataSerializable(params string[] tags)
		{
			this.tags = tags;
		}

		public bool HasTag(string tag, bool includeUntagged)
		{
			// An empty query tag matches every marked member.
			if (tag == string.Empty)
				return true;
			
			// Untagged members match a non-empty tag only when includeUntagged is true.
			if (this.tags == null || this.tags.Length == 0)
				return includeUntagged;
			
			for (int i = 0; i < this.tags.Length; i++)
			{
				string dataTag = this.tags[i];
				// Tags compare case-insensitively, so "Save" matches "save".
				if (string.Compare(tag, dataTag, true) == 0)
					return true;
			}
			
			return false;
		}
	}

	public abstract class DataStorage : MonoBehaviour
	{
		public abstract DataStorageFlags storageFlags
		{
			get;
		}

		public abstract void SaveString(LoginUser loginUser, string key, string value, DataAccessLevel accessLevel);

		public abstract string LoadString(LoginUser loginUser, string key);
	}
}
