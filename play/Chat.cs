// Chat: the chat manager with the world channel, whose messages go to the chat console, and the
// town's chat: the console that lists the messages and the input that sends one.
using NorneFen.GDK;
using NorneFen.UI;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class Chat
	{
		public const string Console = "Chat";

		public static void Add(GameObject root)
		{
			ChatManager chat = Add<ChatManager>(root);
			ChatChannel world = Child(chat.gameObject, "World").AddComponent<ChatChannel>();
			world.channelType = "World";
			world.channelName = "World";
			world.consoleName = Console;
			chat.channelTypeList.Add(world);
			chat.channelList.Add(world);

			root.GetComponentInChildren<TORRILIO.ConsoleManager>().simpleConsoles.Add(new ConsoleSimple(Console));
		}

		/// <summary>The town's chat: the messages of the world channel, and the input that sends one.</summary>
		public static void AddTownChat(GameObject layout)
		{
			UIConsole console = Child(layout, "ChatConsole").AddComponent<UIConsole>();
			console.defaultConsoleNames.Add(Console);
			console.consoleItemTemplate = Text(console.gameObject, "Message").gameObject.AddComponent<UIConsoleItem>();

			UIChatInput input = Child(layout, "ChatInput").AddComponent<UIChatInput>();
			input.inputField = Child(input.gameObject, "ChatText").AddComponent<InputField>();
			Button(input.gameObject, "BtnSend", input, "InputMessage");
		}
	}
}
