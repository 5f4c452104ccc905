/*
 * Drives the package as a phone app would, inside one process. Each test builds a fresh controller
 * through Start. Start writes the product info and promo files into the app folder, turns both
 * user switches on and empties the native tile sets and the tracked events. The test then plays
 * the host's part with RunFrames, Unity messages to the MelreDor object, and NativePlugin taps and
 * closes. Assertions read back what the native side shows and what Mixpanel recorded. The clock,
 * PlayerPrefs and events are static, and the clock only moves forward, so the tests must run one
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

// The package's state is static, as in Unity, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelreDor.Tests {
	public class ControllerTests {
		const string ParentsUrl = "https://example.com/parents";
		const string PageUrl = "https://example.com/promo";

		// Reaches the controller's static state, as a new start of the app would find it.
		class Host : Controller {
			public static void Reset(bool quitting) {
				if (s_Instance != null) {
					// Destroying the old object also destroys its children and takes them out of
					// GameObject.Find, so a new controller is not confused with the old one.
					DestroyImmediate(s_Instance.gameObject);
				}
				s_Instance = null;
				// With quitting set to true, a test can check that Instance returns null while the
				// app quits.
				IsQuitting = quitting;
			}
		}

		// A new app on a phone, with this product's info and the promo data it points at.
		static Controller Start(RuntimePlatform platform = RuntimePlatform.Android, bool parentsEnabled = true,
				string crossPromoAPI = "Enabled", string crossPromoUrl = "promo.json") {
			Host.Reset(false);
			Application.isPlaying = true;
			Application.platform = platform;
			Application.identifier = "com.example.tests";
			// Written as the asset JSON that Resources.Load fills into ProductInfo; Json.NET maps
			// the CrossPromoAPI string to the enum member of that name.
			Write("Resources/ProductInfo/com.example.tests.asset", JsonConvert.SerializeObject(new {
				ParentsEnabled = parentsEnabled, PromoEnabled = true, CrossPromoAPI = crossPromoAPI, ParentsUrl, CrossPromoUrl = crossPromoUrl }));
			Write("promo.json", "{\"image_url\":\"promo.png\",\"page_url\":\"" + PageUrl + "\"}");
			// no-image.json reads as valid data, but it points at missing.png, which is never
			// written, so only the image download fails.
			Write("no-image.json", "{\"image_url\":\"missing.png\",\"page_url\":\"" + PageUrl + "\"}");
			Write("promo.png", "image");
			// PlayerPrefs is static and may be loaded from a saved file, so both switches are set
			// on here; a test that turns one off would otherwise affect the next.
			PlayerPrefs.SetInt(AndroidSettings.PromoEnabledKey, 1);
			PlayerPrefs.SetInt(AndroidSettings.ParentsEnabledKey, 1);
			NativePlugin.ShownTiles.Clear();
			NativePlugin.DisabledTiles.Clear();
			NativePlugin.WebViewUrl = NativePlugin.Settings = null;
			Mixpanel.Events.Clear();
			// An earlier web view or video test can leave the volume faded to zero.
			AudioListener.volume = 1;
			return Controller.Instance;
		}

		// A started app on its home screen, once its promo has loaded.
		static Controller Show() {
			var controller = Start();
			controller.ShowGUI(true);
			// A tenth of a second is six frames, enough for the promo coroutines, whose downloads
			// finish inside WWW's constructor.
			Application.RunFrames(0.1f);
			return controller;
		}

		static void Write(string path, string text) {
			path = Path.Combine(AppContext.BaseDirectory, path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		static void Message(string methodName, object value) {
			// SendMessage calls the method of that name on every component of MelreDor, public or
			// private.
			GameObject.Find("MelreDor").SendMessage(methodName, value);
		}

		static string Shown() {
			return string.Join(" ", NativePlugin.ShownTiles.OrderBy(t => t));
		}

		static Dictionary<string, object> Event(string name) {
			// Last throws when no event of that name was tracked, so each lookup also asserts that
			// the event happened.
			return Mixpanel.Events.Last(e => e.Name == name).Properties;
		}

		static void Unlock(bool success) {
			// A wrong swipe is the next direction of the four: Right (3) + 1 = 4, and 4 % 4 = Up
			// (0), so it never matches the asked direction.
			var direction = success ? ParentalLock.Direction : (SwipeDirection)(((int)ParentalLock.Direction + 1) % 4);
			ParentalLock.OnSwipe(direction, ParentalLock.FingerCount);
		}

		[Fact]
		public void InstanceBuildsTheObjectAndItsChildrenOnceAndOnlyInPlay() {
			var controller = Start();
			Assert.Same(controller, Controller.Instance);
			Assert.Same(controller.gameObject, GameObject.Find("MelreDor"));
			// These are the seven child objects, and each must be parented to the controller's
			// transform.
			foreach (var child in new[] { "Analytics", "Lock", "Parents", "Promo", "Native", "Service", "Settings" }) {
				Assert.Same(controller.transform, GameObject.Find(child).transform.parent);
			}
			// Instance must be null while the app quits and outside play mode.
			Host.Reset(true);
			Assert.Null(Controller.Instance);
			Host.Reset(false);
			Application.isPlaying = false;
			Assert.Null(Controller.Instance);
		}

		[Theory]
		[InlineData(RuntimePlatform.Android, "Parents Settings")]
		[InlineData(RuntimePlatform.LinuxPlayer, "Parents")]
		public void FirstShowStartsTheAppThenShowsTheTiles(RuntimePlatform platform, string tiles) {
			var controller = Start(platform);
			// Read before ShowGUI because the launch count may carry over from earlier tests.
			var launches = PlayerPrefs.GetInt("numberOfLaunches");
			controller.ShowGUI(true);
			Assert.Equal(launches + 1, Event(MixpanelConstants.EventAppStarted)["count"]);
			// The promo has not loaded yet, so only Parents shows, plus Settings on Android.
			Assert.Equal(tiles, Shown());
			Application.RunFrames(0.1f);
			// In sorted order Promo falls after Parents: "Parents Settings" gives "Parents Promo
			// Settings", and "Parents" gives "Parents Promo".
			Assert.Equal("Parents Promo" + tiles.Substring("Parents".Length), Shown());
			controller.ShowGUI(false);
			// A second ShowGUI call must not track App Started again.
			Assert.Single(Mixpanel.Events, e => e.Name == MixpanelConstants.EventAppStarted);
		}

		[Fact]
		public void ShowWithoutPromoLeavesThePromoTileOff() {
			var controller = Start();
			// With the second argument true, the promo tile stays off even after the promo has had
			// frames to load.
			controller.ShowGUI(true, true);
			Application.RunFrames(0.1f);
			Assert.Equal("Parents Settings", Shown());
		}

		[Fact]
		public void HideTurnsEveryTileOffThroughPauseAndResume() {
			var controller = Show();
			controller.HideGUI(true);
			// After HideGUI, a pause and resume must not bring any tile back; the frames let any
			// reload finish before the check.
			Message("OnApplicationPause", true);
			Message("OnApplicationPause", false);
			Application.RunFrames(0.1f);
			Assert.Equal("", Shown());
		}

		[Fact]
		public void LoadedPromoShowsItsTileWithTheImpression() {
			Show();
			Assert.Contains("Promo", NativePlugin.ShownTiles);
			// The native image holds the bytes of promo.png, whose text is "image".
			Assert.Equal("image", System.Text.Encoding.UTF8.GetString(NativePlugin.PromoImage));
			var impression = Event(MixpanelConstants.EventXPromoImpressionIconOnHomeScreen);
			Assert.Equal("promo.png", impression["image_url"]);
			Assert.Equal(PageUrl, impression["page_url"]);
		}

		/// <summary>
		/// The four cases are a disabled service, a URL that fails to download, a body that is not
		/// JSON, and data whose image fails to download.
		/// </summary>
		[Theory]
		[InlineData("Disabled", "promo.json")]
		[InlineData("Enabled", "missing.json")]
		[InlineData("Enabled", "promo.png")]
		[InlineData("Enabled", "no-image.json")]
		public void FailedOrDisabledPromoLeavesItsTileOff(string crossPromoAPI, string crossPromoUrl) {
			var controller = Start(crossPromoAPI: crossPromoAPI, crossPromoUrl: crossPromoUrl);
			controller.ShowGUI(true);
			Application.RunFrames(0.1f);
			Assert.Equal("Parents Settings", Shown());
			// The Service fails in the first three cases and the Promo in the last, so one of the
			// two errors is set.
			Assert.NotNull(controller.Service.Error ?? controller.Promo.Error);
		}

		[Fact]
		public void ResumeDownloadsThePromoAgainOnlyOnceItIsStale() {
			// Started late, so that the content's age, not the clock's, decides.
			Application.RunFrames(121);
			var controller = Show();
			Write("promo.json", "{\"image_url\":\"promo.png\",\"page_url\":\"https://example.com/new\"}");
			// promo.json now holds a new page URL, but 60 s later the data is still fresh, so
			// resume keeps the old URL.
			Application.RunFrames(60);
			Message("OnApplicationPause", true);
			Message("OnApplicationPause", false);
			Application.RunFrames(0.1f);
			Assert.Equal(PageUrl, controller.Service.PromoData.PageUrl);
			// After 61 s more the data is about 121 s old and stale, so resume downloads the new
			// URL and shows the tile again.
			Application.RunFrames(61);
			Message("OnApplicationPause", true);
			Message("OnApplicationPause", false);
			Application.RunFrames(0.1f);
			Assert.Equal("https://example.com/new", Event(MixpanelConstants.EventXPromoImpressionIconOnHomeScreen)["page_url"]);
			Assert.Contains("Promo", NativePlugin.ShownTiles);
		}

		[Fact]
		public void PromoTapOpensThePromoPage() {
			Show();
			// A tap on the shown, enabled Promo tile tracks the click and opens the promo web view
			// on the data's page URL.
			NativePlugin.Tap("Promo");
			Assert.NotNull(Event(MixpanelConstants.EventXPromoClicksHomeScreenIcon));
			Assert.Equal("Promo", NativePlugin.WebView);
			Assert.Equal(PageUrl, NativePlugin.WebViewUrl);
		}

		[Theory]
		[InlineData(true, ParentsUrl, "yes")]
		[InlineData(false, null, "no")]
		public void ParentsTapOpensTheParentsPageOnlyWhenUnlocked(bool success, string url, string unlocks) {
			var controller = Show();
			NativePlugin.Tap("Parents");
			Assert.NotNull(Event(MixpanelConstants.EventForParentsClicksHomeScreenIcon));
			// While the lock is up, all three tiles refuse taps; answering the lock either way
			// enables them again.
			Assert.Equal(3, NativePlugin.DisabledTiles.Count);
			Unlock(success);
			Assert.Empty(NativePlugin.DisabledTiles);
			// Only the asked swipe opens the product's ParentsUrl; a wrong one opens nothing, so
			// WebViewUrl stays null from Start.
			Assert.Equal(url, NativePlugin.WebViewUrl);
			Assert.Equal(success, controller.Native.isParentsWebViewVisible);
			// The lock impression records "yes" or "no" in unlocks and where the lock was raised
			// in context.
			Assert.Equal(unlocks, Event("Lock Screen - Impression")["unlocks"]);
			Assert.Equal("for parents", Event("Lock Screen - Impression")["context"]);
			Assert.Null(GameObject.Find("AK Finger Gestures Initializer(Clone)"));
		}

		[Theory]
		[InlineData(true, "{\"promoEnabled\":true,\"forParentsEnabled\":true}")]
		[InlineData(false, "{\"promoEnabled\":true}")]
		public void SettingsTapShowsTheProductsSettingsWhenUnlocked(bool parentsEnabled, string settings) {
			var controller = Start(parentsEnabled: parentsEnabled);
			controller.ShowGUI(true);
			NativePlugin.Tap("Settings");
			// The first tap raises the lock, which disables the tile, so the second tap never
			// reaches the package and one click is tracked.
			NativePlugin.Tap("Settings");
			Unlock(true);
			Assert.Empty(NativePlugin.DisabledTiles);
			// The JSON lists only the tiles the product has; without parents it holds only
			// promoEnabled.
			Assert.Equal(settings, NativePlugin.Settings);
			Assert.Single(Mixpanel.Events, e => e.Name == MixpanelConstants.EventSettingsClicksHomeScreenIcon);
			Assert.Equal("settings", Event("Lock Screen - Impression")["context"]);
		}

		[Fact]
		public void WebViewFadesAudioOutAndBackIn() {
			var controller = Show();
			var events = new List<string>();
			controller.OnPromoWebViewWillAppear += () => events.Add("appear");
			controller.OnWebViewDidDisappear += () => events.Add("disappear");
			NativePlugin.Tap("Promo");
			Assert.True(controller.Native.isPromoWebViewVisible);
			// A second and a half of frames fades the volume below 0.01; after the close, the same
			// span brings it back above 0.99.
			Application.RunFrames(1.5f);
			Assert.True(AudioListener.volume < 0.01f);
			NativePlugin.CloseWebView("");
			Assert.False(controller.Native.isPromoWebViewVisible);
			Application.RunFrames(1.5f);
			Assert.True(AudioListener.volume > 0.99f);
			Assert.Equal(new[] { "appear", "disappear" }, events);
		}

		[Fact]
		public void WebViewCloseReloadsThePromoOnErrorOrAfterAPause() {
			var controller = Show();
			NativePlugin.Tap("Promo");
			// Closing with an error drops the promo data at once; the frames that follow load it
			// again.
			NativePlugin.CloseWebView("error");
			Assert.Null(controller.Service.PromoData);
			Application.RunFrames(0.1f);
			NativePlugin.Tap("Promo");
			Message("OnApplicationPause", true);
			Message("OnApplicationPause", false);
			// A pause while the page is open leaves the volume at zero and keeps the data.
			Assert.Equal(0, AudioListener.volume);
			Assert.NotNull(controller.Service.PromoData);
			NativePlugin.CloseWebView("");
			// Closing after that pause drops the data even without an error, and the next frames
			// reload it and show the tile.
			Assert.Null(controller.Service.PromoData);
			Application.RunFrames(0.1f);
			Assert.Contains("Promo", NativePlugin.ShownTiles);
		}

		[Fact]
		public void PauseHidesPromoAndParentsAndResumeFollowsTheUsersSettings() {
			Show();
			Message("OnApplicationPause", true);
			// Pause hides Promo and Parents and leaves Settings shown.
			Assert.Equal("Settings", Shown());
			PlayerPrefs.SetInt(AndroidSettings.ParentsEnabledKey, 0);
			Message("OnApplicationPause", false);
			Application.RunFrames(0.1f);
			// On resume, Parents follows the user's switch, now off, while Promo returns.
			Assert.Equal("Promo Settings", Shown());
		}

		[Fact]
		public void PauseKeepsTheParentsTileWhileItsPageIsOpen() {
			Show();
			NativePlugin.Tap("Parents");
			Unlock(true);
			Message("OnApplicationPause", true);
			// With the parents page open, pause leaves the Parents tile shown.
			Assert.Equal("Parents Settings", Shown());
		}

		[Fact]
		public void VideoHidesEveryTileAndItsEndRestoresThem() {
			var controller = Show();
			Message("InvokeOnVideoWillAppear", null);
			Assert.True(controller.IsVideoPlaying);
			// Video start hides every tile at once; its end brings back all three tiles once
			// frames have run.
			Assert.Equal("", Shown());
			Application.RunFrames(1.5f);
			Assert.True(AudioListener.volume < 0.01f);
			Message("InvokeOnVideoDidDisappear", "");
			Application.RunFrames(0.1f);
			Assert.Equal("Parents Promo Settings", Shown());
		}

		[Fact]
		public void CustomLinkReachesTheGamesNavigationHandler() {
			var controller = Start();
			string url = null;
			controller.OnWebNavigation += u => url = u;
			Message("OnWebViewCustomLink", "game://level/2");
			// The custom link reaches the handler unchanged.
			Assert.Equal("game://level/2", url);
		}

		[Fact]
		public void DeferredParentsPageReachesTheGameWithTheParentsUrl() {
			var controller = Start();
			// A deferred message that arrives before any handler is subscribed must not fail.
			Message("OnParentsDeferred", "ignored");
			string url = null;
			controller.DeferOpenWebView += u => url = u;
			NativePlugin.OpenParentsWebView("https://example.com/other", true);
			// The handler gets the product's ParentsUrl, not the URL that the native side sent.
			Assert.Equal(ParentsUrl, url);
		}

		[Fact]
		public void ShowParentalLockRunsTheMatchingActionOnce() {
			var controller = Start();
			var ran = new List<string>();
			controller.ShowParentalLock(() => ran.Add("success"), () => ran.Add("failed"));
			// A one-finger swipe in the asked direction fails; the next swipe finds no pending
			// callback and does nothing; the new lock then succeeds.
			ParentalLock.OnSwipe(ParentalLock.Direction, 1);
			ParentalLock.OnSwipe(ParentalLock.Direction, ParentalLock.FingerCount);
			controller.ShowParentalLock(() => ran.Add("success"), () => ran.Add("failed"));
			Unlock(true);
			Assert.Equal(new[] { "failed", "success" }, ran);
		}

		[Fact]
		public void QuitSendsAppClosedWithTheSessionsLength() {
			Show();
			Application.RunFrames(5);
			Application.Quit();
			Assert.True(Controller.IsQuitting);
			// Show runs 0.1 s and the test runs 5 s more, so App Closed carries a duration of
			// about 5.1 s, checked to one decimal place.
			Assert.Equal(5.1, Convert.ToDouble(Event(MixpanelConstants.EventAppClosed)["duration"]), 1);
		}

		[Fact]
		public void PropertiesFollowTheProductInfoAndTheUsersSettings() {
			var controller = Start(crossPromoAPI: "Disabled");
			Assert.Equal(ParentsUrl, controller.ProductInfo.ParentsUrl);
			Assert.Equal(ServiceMode.Disabled, controller.ServiceMode);
			// ParentsEnabled needs both the product info and the user's switch; turning the switch
			// off makes it false.
			Assert.True(controller.ParentsEnabled && controller.PromoEnabled);
			PlayerPrefs.SetInt(AndroidSettings.ParentsEnabledKey, 0);
			Assert.False(controller.ParentsEnabled);
			// ParseEnum ignores case but throws ArgumentException on a name the enum lacks.
			Assert.Equal(ServiceMode.Enabled, Controller.ParseEnum<ServiceMode>("enabled"));
			Assert.Throws<ArgumentException>(() => Controller.ParseEnum<ServiceMode>("On"));
		}

		[Fact]
		public void DebugUtilLogsWithItsPrefixAndOnIPhoneTheCallersName() {
			var output = new StringWriter();
			var console = Console.Out;
			// Console output is captured here and restored in finally, so a failing log call
			// cannot leave later tests writing into this buffer.
			Console.SetOut(output);
			try {
				Application.platform = RuntimePlatform.Android;
				DebugUtil.Log("on Android");
				Application.platform = RuntimePlatform.IPhonePlayer;
				DebugUtil.Log("on iPhone");
				DebugUtil.LogWithCallerInfo("checked");
			} finally {
				Console.SetOut(console);
			}
			var caller = "MelreDor.Tests.ControllerTests -> " + nameof(DebugUtilLogsWithItsPrefixAndOnIPhoneTheCallersName);
			// On Android a log has only the prefix; on iPhone the calling class and method come
			// first; LogWithCallerInfo writes a warning that holds the caller and the message.
			Assert.Equal(new[] {
				"PrideTixUnity->on Android",
				caller + " => PrideTixUnity->on iPhone",
				"Warning: PrideTixUnity->" + caller + " ==> checked"
			}, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
		}
	}
}
