// The first scene, as the game's scene file would hold it: the manager launcher with the manager
// root prefab (the managers, each on its own child, set as the code expects) and the scene's own
// objects. Unity's player loads these from the scene; here the start makes them in code. Tests
// load the same scene.
using System.Collections.Generic;
using System.Reflection;
using NorneFen;
using NorneFen.Network;
using NorneFen.SNS;
using NorneFen.UI;
using UnityEngine;

namespace Play
{
	public static class FirstScene
	{
		/// <summary>The scene's name, as the build lists it.</summary>
		public const string Name = "Main";

		/// <summary>
		/// Makes the scene's objects: Unity would load them from the scene file. The launcher
		/// puts the manager root in play as it wakes.
		/// </summary>
		public static void Load()
		{
			UnityPlayer.firstSceneName = Name;
			UnityPlayer.productName = "TORRILIO";

			GameObject launcher = new GameObject("ManagerLauncher");
			launcher.SetActive(false);
			launcher.AddComponent<ManagerLauncher>().managerPrefab = NewManagerRoot();
			launcher.SetActive(true);

			new GameObject("AuthStarter").AddComponent<AuthStarter>();
		}

		/// <summary>The manager root prefab: each manager on a child of its own.</summary>
		static ManagerRoot NewManagerRoot()
		{
			GameObject root = UnityPlayer.NewPrefab("ManagerRoot");
			ManagerRoot managerRoot = root.AddComponent<ManagerRoot>();

			Add<AppManager>(root);
			Add<DataManager>(root);
			Add<PlatformManager>(root);
			Add<TimerManager>(root);
			Add<LocalizationManager>(root);
			Add<ObjectCacheManager>(root);
			Add<UIManager>(root);
			Add<DialogManager>(root);
			Add<Navigation>(root);
			Add<SNSManager>(root);
			Add<LoginManager>(root);

			NetworkManager network = Add<NetworkManager>(root);
			network.apis.Add(Add<ClientDummy>(network.gameObject));
			Set(network, "_clientType", "Dummy");

			AuthProcessManager auth = Add<AuthProcessManager>(root);
			AddStep(auth, Add<AuthProcess_SystemCheck>(auth.gameObject));
			AuthProcess_ServiceStatus serviceStatus = Add<AuthProcess_ServiceStatus>(auth.gameObject);
			Set(serviceStatus, "_isEnabled", true);
			AddStep(auth, serviceStatus);
			AuthProcess_Login login = Add<AuthProcess_Login>(auth.gameObject);
			login.autoLogin = false;
			login.loginOrders = new List<LoginStarter.LoginType> { LoginStarter.LoginType.Saved, LoginStarter.LoginType.Device };
			Set(login, "_isEnabled", true);
			AddStep(auth, login);

			return managerRoot;
		}

		/// <summary>A component on a new child of the parent, named after its type.</summary>
		static T Add<T>(GameObject parent) where T : Component
		{
			GameObject go = UnityPlayer.NewPrefab(typeof(T).Name, parent.transform);
			return go.AddComponent<T>();
		}

		static void AddStep(AuthProcessManager auth, MonoBehaviour step)
		{
			auth.authProcessList.Add(new AuthProcessManager.Process { processComponent = step });
		}

		/// <summary>A serialized field, as the inspector sets it.</summary>
		static void Set(object target, string field, object value)
		{
			for (System.Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (info != null)
				{
					info.SetValue(target, value);
					return;
				}
			}
			throw new System.MissingFieldException(target.GetType().Name, field);
		}
	}
}
