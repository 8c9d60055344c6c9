/*
 * Json.NET contract resolver that serializes only the data items DataManager declares for a type.
 * An item is kept when it is network data and network data is included, or when it is observable
 * and observable data is included. Items whose network data does not accept the flags are dropped.
 */
namespace NorneFen
{
	using System.Collections.Generic;
	using System.Reflection;
	using Newtonsoft.Json.Serialization;

	public class DataContainerContractResolver : DefaultContractResolver
	{
		public bool includeNetworkData;
		public bool includeObservableData;
		public List<string> flags;

		public DataContainerContractResolver(bool includeNetworkData, bool includeObservableData) : base()
		{
			this.includeNetworkData = includeNetworkData;
			this.includeObservableData = includeObservableData;
		}

		protected override List<MemberInfo> GetSerializableMembers(System.Type objectType)
		{
			List<MemberInfo> list = new List<MemberInfo>();
			var dataClass = DataManager.instance.GetDataClass(objectType);
			// Types that DataManager does not know get an empty list, so none of their members are
			// serialized.
			if (dataClass == null)
				return list;
			foreach (var pair in dataClass.pureDataItems)
			{
				var item = pair.Value;
				// Items without network data skip this flag check.
				if ((item.networkData != null && item.networkData.HasFlag(flags) == false))
					continue;
				if (includeNetworkData == true && item.isNetworkData == true)
					list.Add(item.memberInfo);
				else if (includeObservableData == true && item.observable == true)
					list.Add(item.memberInfo);
			}
			return list;
		}
	}
}
