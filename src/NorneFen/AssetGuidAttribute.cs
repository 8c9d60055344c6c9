/*
 * Property attribute that records the asset type a GUID string field refers to, with static
 * helpers that map between GUID strings and assets.
 */
using System;
using UnityEngine;

namespace NorneFen
{
	public class AssetGuidAttribute : PropertyAttribute {

		public Type assetType;

		public AssetGuidAttribute( Type assetType ) {
			this.assetType = assetType;
		}

		public static UnityEngine.Object GetAsset(string assetGuid, Type assetType)
		{
			return null;
		}
		public static T GetAsset<T>(string assetGuid)
			where T : UnityEngine.Object
		{
			// The result is cast with as, so an asset of another type comes back as null instead
			// of throwing.
			return GetAsset(assetGuid, typeof(T)) as T;
		}
		public static string GetGuid(UnityEngine.Object asset)
		{
			if ( !asset ) {
				return string.Empty;
			}
			return string.Empty;
		}

	}
}
