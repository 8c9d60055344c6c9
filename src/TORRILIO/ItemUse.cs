using System;
using NorneFen;
using NorneFen.GDK;
using Newtonsoft.Json;

namespace TORRILIO
{
	/// <summary>
	/// Where an item template may appear: whether it is usable at all, sold in shops, offered in
	/// exchanges, dropped by monsters and given as a reward. Set on the template in the inspector.
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class ItemUse : IItemUse
	{
		[JsonProperty]
		public bool _isValid = true;
		[JsonProperty]
		public bool _inShop = true;
		[JsonProperty]
		public bool _inExchange = true;
		[JsonProperty]
		public bool _inDrop = true;
		[JsonProperty]
		public bool _inReward = true;

		[DataObservable]
		public bool isValid { get { return _isValid; } }
		[DataObservable]
		public bool inShop { get { return _inShop; } }
		[DataObservable]
		public bool inExchange { get { return _inExchange; } }
		[DataObservable]
		public bool inDrop { get { return _inDrop; } }
		[DataObservable]
		public bool inReward { get { return _inReward; } }
	}
}
