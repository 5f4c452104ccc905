// The host's part, as Unity and the phone play it: starts the package on an Android phone, runs a
// second of frames, shows what the native side shows and what was tracked, and quits.
using System;
using System.Linq;
using MelreDor;
using UnityEngine;

public static class Program {
	public static void Main() {
		Application.platform = RuntimePlatform.Android;
		Application.identifier = "com.example.game";
		Controller.Instance.ShowGUI(true);
		Application.RunFrames(1f);
		Console.WriteLine("Tiles shown: " + string.Join(", ", NativePlugin.ShownTiles.OrderBy(t => t)));
		Console.WriteLine("Events tracked: " + string.Join(", ", Mixpanel.Events.Select(e => e.Name)));
		Application.Quit();
	}
}
