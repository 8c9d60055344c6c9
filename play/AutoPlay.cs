// Auto-play on quit: the English texts of the quit dialog and of its auto-play, and the demo's
// hunter, whose hunting floor (the Dark Temple's first, which any character may auto-play) the
// demo's first login finds registered for auto-play, as the demo's dummy answer has it.
using TORRILIO;
using UnityEngine;

namespace Play
{
	public static class AutoPlay
	{
		static readonly string[,] sEnglish =
		{
			{ "Dialog/Quit/Title", "Quit" },
			{ "Dialog/Quit/Content/Common", "Quit the game?" },
			{ "Dialog/Quit/Content/Town", "Or let your character hunt on its own while you are away." },
			{ "Button/PlayAuto", "Auto-play" },
			{ "Dialog/Quit/Content/PlayAuto", "Preparing the auto-play..." },
			{ "Message/PrepareAutoPlay", "Preparing the auto-play" },
			{ "Dialog/Quit/Content/SendingAuto", "Sending the auto-play..." },
			{ "Dialog/Quit/Content/SuccessAuto", "Your character hunts on its own until you come back." },
			{ "Dialog/Quit/Content/FailedAuto", "The auto-play could not be sent." },
			{ "Button/Quit", "Quit" },
		};

		public static void Add(GameObject root)
		{
			Localization.AddTexts(root, sEnglish);
		}

		/// <summary>The demo's hunter has mastered the Dark Temple's first floor, where it hunts.</summary>
		public static DemoPreset HunterPreset(DemoPreset preset)
		{
			preset.masterDungeon = SceneGroup.DarkTemple;
			preset.masterDungeonFloor = 1;
			return preset;
		}
	}
}
