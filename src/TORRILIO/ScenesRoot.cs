/*
 * Scene groups coded by range: 10s towns, 100s dungeons, 200s doll towers; each DollTower_ value
 * is its dungeon's plus 100, e.g. DarkTemple 101 and 201.
 */
namespace TORRILIO
{
	public enum SceneGroup
	{
		None = 0,
		Town = 10,
		Village = 11,
		SinkRuins = 100,
		DarkTemple = 101,
		KingsCastle = 102,
		SageTower = 103,
		DollTower_SinkRuins = 200,
		DollTower_DarkTemple = 201,
		DollTower_KingsCastle = 202,

		Arena = 500,

		Test = 1000,
	}

	public enum SceneMode
	{
		Normal = 0,
		PKTest = 1000,
	}
}
