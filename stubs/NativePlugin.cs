// A plain stand-in for the phone's native side (a device), which is not rebuilt here. It keeps what
// the device would show and answers as the device does, with Unity messages to the "MelreDor" object.
// Tap and CloseWebView are the host's part: the person at the screen.
using System.Collections.Generic;
using UnityEngine;

public static class NativePlugin {
	public static readonly HashSet<string> ShownTiles = new HashSet<string>();
	public static readonly HashSet<string> DisabledTiles = new HashSet<string>();
	public static byte[] PromoImage;
	public static string WebView;
	public static string WebViewUrl;
	public static string Settings;

	public static void SetTileShown(string tile, bool shown, bool animated) {
		if (shown) {
			ShownTiles.Add(tile);
		} else {
			ShownTiles.Remove(tile);
		}
	}

	public static void SetTileEnabled(string tile, bool enabled) {
		if (enabled) {
			DisabledTiles.Remove(tile);
		} else {
			DisabledTiles.Add(tile);
		}
	}

	public static void SetPromoImage(byte[] image) {
		PromoImage = image;
	}

	public static void ShowSettings(string settings) {
		Settings = settings;
	}

	public static void OpenWebView(string url) {
		Open("Promo", url);
	}

	public static void OpenParentsWebView(string url, bool deferred) {
		if (deferred) {
			Send("OnParentsDeferred", url);
		} else {
			Open("Parents", url);
		}
	}

	// A tap on a tile reaches the package only while the tile is shown and takes taps.
	public static void Tap(string tile) {
		if (ShownTiles.Contains(tile) && !DisabledTiles.Contains(tile)) {
			Send("On" + tile + "Tap", "");
		}
	}

	// Closes the open web view; data is "" or "error".
	public static void CloseWebView(string data) {
		var webView = WebView;
		WebView = null;
		WebViewUrl = null;
		Send("InvokeOn" + webView + "WebViewDidDisappear", data);
	}

	private static void Open(string webView, string url) {
		WebView = webView;
		WebViewUrl = url;
		Send("InvokeOn" + webView + "WebViewWillAppear", "");
	}

	private static void Send(string message, string data) {
		GameObject.Find("MelreDor").SendMessage(message, data);
	}
}
