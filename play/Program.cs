// The start: makes the first scene's objects, as Unity's player loads them from the scene file
// (the demo build's when the second argument is DemoIntro), and plays frames until
// Application.Quit or the frame count given as the first argument, with the lines of standard
// input as the player's touches and keys; then the player closes.
using System;
using UnityEngine;

namespace Play
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int frames = args.Length > 0 ? int.Parse(args[0]) : -1;
			FirstScene.Load(args.Length > 1 ? args[1] : FirstScene.Name);
			UnityPlayer.input = Console.In;
			int played = UnityPlayer.Run(frames);
			UnityPlayer.Close();
			Console.WriteLine("Played " + played + " frames.");
			return 0;
		}
	}
}
