using UnityEngine;

namespace MelreDor {
	// The package's bridge to the phone's native side, which shows the tiles, web views and settings
	// screen and answers with messages to the "MelreDor" object.
	public class Native : MonoBehaviour {
		public bool isPromoWebViewVisible;
		public bool isParentsWebViewVisible;

		public string BundleId {
			get { return Application.identifier; }
		}

		// Whether the tile takes taps.
		public void SetSettingsTileEnabled(bool enabled) {
			NativePlugin.SetTileEnabled("Settings", enabled);
		}

		public void SetPromoTileEnabled(bool enabled) {
			NativePlugin.SetTileEnabled("Promo", enabled);
		}

		public void SetParentsTileEnabled(bool enabled) {
			NativePlugin.SetTileEnabled("Parents", enabled);
		}

		public void SetTileShown(string tile, bool shown, bool animated) {
			NativePlugin.SetTileShown(tile, shown, animated);
		}

		public void SetPromoImage(byte[] image) {
			NativePlugin.SetPromoImage(image);
		}

		public void ShowSettings(string settings) {
			NativePlugin.ShowSettings(settings);
		}

		// Opens the promo page.
		public void OpenWebView(string url) {
			NativePlugin.OpenWebView(url);
		}

		public void OpenParentsWebView(string url, bool deferred) {
			NativePlugin.OpenParentsWebView(url, deferred);
		}
	}
}
