using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.Network
{
	/// <summary>
	/// Asset holding the named server addresses a client can connect to, and the one selected.
	/// </summary>
	public class NetworkAddress : ScriptableObject
	{
		[Serializable]
		public class Address
		{
			public string name;
			public string address;
			public int port;
		}

		public List<Address> addresses = new List<Address>();

		[SerializeField]
		private string _selectedAddressName = string.Empty;

		public string selectedAddressName
		{
			get { return _selectedAddressName; }
			set { _selectedAddressName = value; }
		}

		/// <summary>
		/// The address named selectedAddressName, or the first one when no name matches; null when
		/// there are none.
		/// </summary>
		public Address selectedAddress
		{
			get
			{
				for (int i = 0; i < addresses.Count; ++i)
				{
					if (addresses[i] != null && addresses[i].name == _selectedAddressName)
						return addresses[i];
				}
				return addresses.Count > 0 ? addresses[0] : null;
			}
		}

		public List<string> GetAddressNames()
		{
			List<string> names = new List<string>();
			for (int i = 0; i < addresses.Count; ++i)
			{
				if (addresses[i] != null)
					names.Add(addresses[i].name);
			}
			return names;
		}
	}
}
