using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.Network;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TORRILIO
{
	/// <summary>
	/// The list of the server addresses that the network manager knows. Clicking one selects it,
	/// hands a custom user id to the login when one is given, and loads loadSceneOnClick.
	/// </summary>
	public class UIServerList : NorneFen.Grid.Grid
	{
		[SceneLevel]
		public string loadSceneOnClick = string.Empty;
		/// <summary>
		/// The user to log in as instead of the saved or device user; Empty for none.
		/// </summary>
		[NonSerialized]
		public Guid customUserId = Guid.Empty;
		/// <summary>
		/// Whether the custom user is kept as the saved login.
		/// </summary>
		[NonSerialized]
		public bool saveCustomUserId = false;
		public bool initListOnStart = true;

		List<string> mServerNames = new List<string>();

		protected override void Start()
		{
			base.Start();

			if (initListOnStart)
				InitList();
		}

		public override void InitList()
		{
			mServerNames.Clear();
			var names = NetworkManager.GetServerAddressList();
			if (names != null)
				mServerNames.AddRange(names);

			SetupSize(mServerNames.Count);
			base.InitList();
		}

		public string GetServerName(int index)
		{
			if (index < 0 || index >= mServerNames.Count)
				return string.Empty;
			return mServerNames[index];
		}

		public void SelectServer(string serverName)
		{
			if (debug)
				LogMon.Log("UIServerList.SelectServer() : server (" + serverName + "), customUserId (" + customUserId + "), scene (" + loadSceneOnClick + ")", this);

			if (NetworkManager.instance && NetworkManager.instance.networkAddress)
				NetworkManager.instance.networkAddress.selectedAddressName = serverName;

			if (customUserId != Guid.Empty && LoginManager.instance)
				LoginManager.instance.SetTemporaryLoginId(customUserId, saveCustomUserId);

			if (!string.IsNullOrEmpty(loadSceneOnClick))
				Navigation.instance.LoadSceneAsync(loadSceneOnClick, LoadSceneMode.Single);
		}
	}
}
