/*
 * Scene logic phases Load 1 to Play 4 after None; Max is 5.
 */
namespace TORRILIO
{
	public enum SceneLogicStatus
	{
		None = 0,
		Load,
		Init,
		PrePlay,
		Play,
		Max,
	}
}
