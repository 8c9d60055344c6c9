using NorneFen;

namespace TORRILIO
{
	/// <summary>
	/// The information shown for the scene chosen in the scene selection dialog; the UI bound to it
	/// reads the scene.
	/// </summary>
	public class UISceneInfoItems : DataContainer
	{
		Scene mScene;

		[DataObservable]
		public Scene scene
		{
			get { return mScene; }
			set { this.CheckUpdateData("scene", ref mScene, value); }
		}
	}
}
