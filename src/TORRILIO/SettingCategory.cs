/*
 * Setting categories numbered Game 0, Graphic 1, Info 2, Etc 3.
 */
namespace TORRILIO
{
	public enum SettingCategory
	{
		Game = 0,
		Graphic,		
		Info,
		Etc,
	}
}
