namespace TORRILIO
{
	/// <summary>
	/// The scene setting of the camera's global fog effect.
	/// </summary>
	public class SceneSetting_GlobalFog : SceneSettingGeneric<SceneSetting_GlobalFog>
	{
	}
}
