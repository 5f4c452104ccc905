/*
 * Builds and manages a persistent overlay of Settings, For Parents and cross-promo tiles, and
 * keeps it in step with native web views, video playback and app pause and resume. The Instance
 * getter creates the controller GameObject and its child components on first use, and the typed
 * properties find those children lazily. ShowGUI, HideGUI and OnApplicationPause set or read
 * State. The Reload and TurnXContentOn/Off helpers check State before showing any tile. Promo
 * content arrives in two steps: Service.Load, then OnServiceComplete calls Promo.Load, then
 * OnPromoComplete shows the tile. Native calls the Invoke methods to report web view and video
 * visibility, and those methods fade the audio out and back in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelvelixPlatform;
using UnityEngine;
using Newtonsoft.Json;

#pragma warning disable 0414

namespace MelreDor {
	public class Controller : MonoBehaviour {

		/// <summary>
		/// The single controller. It is set only by the Instance getter, and the methods below
		/// reach their children through it.
		/// </summary>
		protected static Controller s_Instance;
		[NonSerialized] protected Analytics m_Analytics;
		[NonSerialized] protected Native m_Native;
		[NonSerialized] protected Settings m_Settings;
		[NonSerialized] protected Parents m_Parents;
		[NonSerialized] protected Promo m_Promo;
		[NonSerialized] protected Service m_Service;
		/// <summary>
		/// Filled on first read of the ProductInfo property. It stays cached while the object tests
		/// true.
		/// </summary>
		[NonSerialized] private ProductInfo m_ProductInfo;	

		/// <summary>
		/// These callbacks are kept in static fields, so the lock callback reads whichever pair the
		/// latest ShowParentalLock call stored.
		/// </summary>
		private static Action successAction;
		private static Action canceledOrFailedAction;
		/// <summary>
		/// PlayerPrefs key that holds the launch count across sessions. SendEventAppStarted
		/// increments it.
		/// </summary>
		private static string PlayerPrefsNumberOfLaunchesKey = "numberOfLaunches";
		private static string MixPanelPropertyNumberOfLaunchesCountKey = "count"; 

		//////////////
		#region Properties
		//////////////

		// Returns a (dynamically allocated) instance of the controller.
		// Don't make an instance if we are not running

		public static Controller Instance {
			// Builds the hierarchy only in play mode, outside quit and when no instance exists.
			// Otherwise it returns the current value, which may be null. The Lock object gets no
			// component. Each child is parented under the controller so DontDestroyOnLoad on the
			// controller's GameObject keeps the whole tree across scene loads.
			get {
				if (IsPlaying && !IsQuitting && s_Instance == null) {
					GameObject controller = new GameObject ("MelreDor");
					GameObject analytics = new GameObject ("Analytics");
					GameObject lockGO = new GameObject ("Lock");
					GameObject parents = new GameObject ("Parents");
					GameObject promo = new GameObject ("Promo");
					GameObject native = new GameObject ("Native");
					GameObject service = new GameObject ("Service");
					GameObject settings = new GameObject ("Settings");

					s_Instance = controller.AddComponent<Controller>();
	
					Analytics analyticsInstance = analytics.AddComponent<Analytics>();
					Parents parentsInstance = parents.AddComponent<Parents>();
					Promo promoInstance = promo.AddComponent<Promo>();
					Native nativeInstance = native.AddComponent<Native>();
					Service serviceInstance = service.AddComponent<Service>();
					Settings settingsInstance = settings.AddComponent<Settings>();

					analyticsInstance.transform.parent = s_Instance.transform;
					lockGO.transform.parent = s_Instance.transform;
					parentsInstance.transform.parent = s_Instance.transform;
					promoInstance.transform.parent = s_Instance.transform;
					nativeInstance.transform.parent = s_Instance.transform;
					serviceInstance.transform.parent = s_Instance.transform;
					settingsInstance.transform.parent = s_Instance.transform;

					DontDestroyOnLoad(s_Instance);
				}
				return s_Instance;
			}
		}

		public static string InstanceAssetPath {
			get {
				return "Assets/MelreDor/Resources/MelreDor.prefab";
			}
		}

		public static string InstanceResourcePath {
			get {
				return "MelreDor";
			}
		}

		// Returns whether or not we are in PLAY MODE
		public static bool IsPlaying {
			get { return Application.isPlaying; }
		}

		public static bool IsQuitting { get; protected set; }

		public bool IsVideoPlaying { get; protected set; }

		public Analytics Analytics {
			get {
                // Looks up the child component once and reuses the cached reference afterward.
                // Native, Settings, Parents, Promo and Service follow the same pattern.
                m_Analytics = m_Analytics ?? GetComponentInChildren<Analytics>();
                return m_Analytics;
			}
            set { m_Analytics = value; }
		}

		public ProductInfo ProductInfo {
			get {
				// Product configuration is resolved from the native bundle id the first time it is
				// needed.
				if (!m_ProductInfo) {
					m_ProductInfo = PlatformUtil.GetActiveProductInfo (Native.BundleId);
				}
				return m_ProductInfo;
			}
		}

		public Native Native {
			get {
                m_Native = m_Native ?? GetComponentInChildren<Native>();
                return m_Native;
			}
		}

		public Settings Settings {
			get {
                m_Settings = m_Settings ?? GetComponentInChildren<Settings>();
                return m_Settings;
			}
		}

		public Parents Parents {
			get {
                m_Parents = m_Parents ?? GetComponentInChildren<Parents>();
                return m_Parents;
			}
		}

		public bool SettingsEnabled {
			get {
                // Settings tiles exist only on Android. TurnSettingsContentOn and
                // TurnSettingsContentOff both check this.
                return Application.platform == RuntimePlatform.Android;
			}
		}

		public bool ParentsEnabled {
			get {
				// Both the product configuration and the Parents component must allow the For
				// Parents tile.
				return ProductInfo.ParentsEnabled && Parents.ForParentsEnabled;
			}
		}

		public Promo Promo {
			get {
                m_Promo = m_Promo ?? GetComponentInChildren<Promo>();
                return m_Promo;
			}
		}

		public bool PromoEnabled {
			get {
				return ProductInfo.PromoEnabled;
			}
		}

		public Service Service {
			get {
                m_Service = m_Service ?? GetComponentInChildren<Service>();
                return m_Service;
			}
		}

		public ServiceMode ServiceMode {
			get {
				// Converts the product's CrossPromoAPI value to text and parses it as a
				// ServiceMode name. Enum.Parse throws if no member has that name.
				return (ServiceMode)Enum.Parse (typeof(ServiceMode), PlatformUtil.GetActiveProductInfo (Controller.Instance.Native.BundleId).CrossPromoAPI.ToString());
			}
		}

		public ControllerState State { get; protected set; }

		private bool IsExpired {
			get {
				// Subtracts Service.Timestamp from Time.realtimeSinceStartup, so both are read as
				// seconds on the same clock. For example, a timestamp of 10 at a time of 140 gives
				// 130, which exceeds 120, so promo data counts as expired.
				var timestamp = Service.Timestamp;
				var now = Time.realtimeSinceStartup;
				var deltaTime = now - timestamp;
				var MAX_TIMEOUT_TIME_SEC = 120f;
				return (deltaTime > MAX_TIMEOUT_TIME_SEC);
			}
		}

		/// <summary>
		/// Set by OnApplicationPause while a web view is open on resume. They ask the matching
		/// DidDisappear handler to reload content once the view closes.
		/// </summary>
		private bool ShouldReloadPromoAfterWebViewClose { get; set; }
		private bool ShouldReloadParentsAfterWebViewClose { get; set; }
		#endregion // Properties

		// A generic string-to-enum parser
		public static T ParseEnum<T>(string value)
		{
			// Matches names case-insensitively. Enum.Parse throws when the text names no member.
			return (T) Enum.Parse(typeof(T), value, true);
		}



		//////////////
		#region Events
		//////////////
		#region Controller & Event Handlers
		public void OnApplicationQuit() {
			// Once set, the Instance getter stops creating a new controller during shutdown.
			IsQuitting = true;
		}

		public void OnEnable() {
		}

		public void OnDisable() {
		}

		public delegate void DeferOpenWebCallback (string url);
		public event DeferOpenWebCallback DeferOpenWebView;

		public event Action OnPromoWebViewWillAppear;
		public event Action OnPromoWebViewDidDisappear;
		public event Action OnParentsWebViewWillAppear;
		public event Action OnParentsWebViewDidDisappear;
		public event Action OnWebViewDidDisappear;
		public event Action OnWebViewDidAppear;
		public event Action OnVideoDidDisappear;
		public event Action OnVideoDidAppear;

		public delegate void WebNavigationCallback(string url);
		public event WebNavigationCallback OnWebNavigation;

		// Send to unity
		public void InvokeOnWebViewWillAppear(string data) {
			// Raises OnWebViewDidAppear, then starts fading the global audio out.
			DebugUtil.Log("Received a call for InvokeOnWebViewWillAppear. " + data);
			if (OnWebViewDidAppear != null) {
				OnWebViewDidAppear.Invoke();
			}
			StartCoroutine( PauseAudio() );
		}

		// Send to unity
		public void InvokeOnWebViewDidDisappear(string data) {
			DebugUtil.Log("Received a call for InvokeOnWebViewDidDisappear. " + data);
			if (OnWebViewDidDisappear != null) {
				OnWebViewDidDisappear.Invoke();
			}
			StartCoroutine( ResumeAudio() );
		}

		// Send to unity
		public void InvokeOnPromoWebViewWillAppear(string data) {
			DebugUtil.Log("Received a call for InvokeOnPromoWebViewWillAppear. " + data);
			// The visibility flag is set before listeners run, so OnApplicationPause can tell the
			// promo web view is open.
			Native.isPromoWebViewVisible = true;
			if (OnPromoWebViewWillAppear != null) {
				OnPromoWebViewWillAppear.Invoke();
			}
			InvokeOnWebViewWillAppear(data);
		}

		// Send to unity
		public void InvokeOnParentsWebViewWillAppear(string data) {
			DebugUtil.Log("Received a call for InvokeOnParentsWebViewWillAppear. " + data);
			Native.isParentsWebViewVisible = true;
			if (OnParentsWebViewWillAppear != null) {
				OnParentsWebViewWillAppear.Invoke();
			}
			InvokeOnWebViewWillAppear(data);
		}

		// Send to unity
		public void InvokeOnPromoWebViewDidDisappear(string data) {
			DebugUtil.Log("Received a call for InvokeOnPromoWebViewDidDisappear. " + data);
			// A pending reload from a resume, or an "error" payload, forces a fresh promo
			// download. The flag is cleared first so the reload happens only once.
			if (ShouldReloadPromoAfterWebViewClose || data == "error") {
				ShouldReloadPromoAfterWebViewClose = false;
				ReloadPromoContent(true);
			}

			Native.isPromoWebViewVisible = false;
			if ( OnPromoWebViewDidDisappear != null) {
				OnPromoWebViewDidDisappear.Invoke();
			}
			InvokeOnWebViewDidDisappear(data); 
		}

		// Send to unity
		public void InvokeOnParentsWebViewDidDisappear(string data) {
			DebugUtil.Log("Received a call for InvokeOnParentsWebViewDidDisappear. " + data);
			// Same rule as the promo handler. A forced reload clears Parents content before
			// showing it again.
			if (ShouldReloadParentsAfterWebViewClose || data == "error") {
				ShouldReloadParentsAfterWebViewClose = false;
				ReloadParentsContent(true);
			}

			Native.isParentsWebViewVisible = false;
			if (OnParentsWebViewDidDisappear != null) {
				OnParentsWebViewDidDisappear.Invoke();
			}
			InvokeOnWebViewDidDisappear(data);
		}
		public void InvokeOnVideoWillAppear() {
			DebugUtil.Log("Received a call for InvokeOnVideoWillAppear. ");
			IsVideoPlaying = true;
			if (OnVideoDidAppear != null) {
				OnVideoDidAppear.Invoke();
			}
			// Hides all three tiles without animation while video plays.
			this.Promo.TurnContentOff(false);
			this.Parents.TurnContentOff(false);
			this.Settings.TurnContentOff(false);
			StartCoroutine(PauseAudio());
		}
		public void InvokeOnVideoDidDisappear(string data) {
			DebugUtil.Log("Received a call for InvokeOnVideoDidDisappear. " + data);
			IsVideoPlaying = false;
			if (OnVideoDidDisappear != null) {
			  OnVideoDidDisappear.Invoke();
			}
			// Tiles come back only in the Visible state. After HideGUI, or with the promo-less
			// state, nothing is reloaded here.
			if (State == ControllerState.Visible) {
				ReloadParentsContent(false);
				ReloadPromoContent(false);
				ReloadSettingsContent();
			}
			StartCoroutine(ResumeAudio());
		}

		private IEnumerator PauseAudio() {
			// Waits one frame, then lowers the volume by 0.05 every 0.05 seconds. Starting from 1
			// this takes about twenty steps, roughly one second.
			yield return null;
			float vol = 1f;
			while( vol > 0f ){
				vol-=0.05f;
				AudioListener.volume = vol;
				yield return new WaitForSeconds(0.05f);
			}
		}

		private IEnumerator ResumeAudio() {
			// The mirror of PauseAudio. The volume climbs from 0 in 0.05 steps every 0.05 seconds.
			yield return null;
			float vol = 0f;
			while( vol <= 1f ){
				vol+=0.05f;
				AudioListener.volume = vol;
				yield return new WaitForSeconds(0.05f);
			}
		}

		#endregion
		#region Other
		/// <summary>
		/// Disables the native tiles while the parental lock is on screen. enableGui turns them
		/// back on from the lock callback.
		/// </summary>
		private void disableGui() {
			DebugUtil.Log("disableGui()");
			Instance.Native.SetSettingsTileEnabled (false);
			Instance.Native.SetPromoTileEnabled (false);
			Instance.Native.SetParentsTileEnabled (false);
		}

		private void enableGui() {
			DebugUtil.Log ("enableGui()");
			Instance.Native.SetSettingsTileEnabled (true);
			Instance.Native.SetPromoTileEnabled (true);
			Instance.Native.SetParentsTileEnabled (true);
		}


		// Turn off Promo, Parents and/or Settings Content
		// OR Download the Service and Promo Content (delayed - redownloads Promo content, resets timer)

		private void ReloadSettingsContent() {
			// Settings are shown in both visible states. Any other state hides them.
			if (State == ControllerState.Visible || State == ControllerState.SansPromoVisible) {
				// Assume WebView was closed. Turn On Settings Button
				TurnSettingsContentOn(false);
			} else {
				// Do not turn on buttons
				TurnSettingsContentOff(false);
			}
		}
			
		/// <summary>
		/// Both branches show Parents with animation. forceReload only adds a Clear first, so the
		/// content is rebuilt.
		/// </summary>
		private void ReloadParentsContent(Boolean forceReload = false) {
			if (State == ControllerState.Visible || State == ControllerState.SansPromoVisible) {
				if (forceReload) {
					Parents.Clear();
					TurnParentsContentOn(true);
				}
				else {
					TurnParentsContentOn(true);
				}
			} else {
				// Do not show Parents Content
				TurnParentsContentOff(false);
			}
		}

		private void ReloadPromoContent(Boolean forceReload = false) {
			// Does nothing when the Promo component is disabled, so an existing tile is left as it
			// is.
			if (Promo.IsEnabled) {
				if (State == ControllerState.Visible) {
					// An expired or forced reload does not show the tile directly. Service.Load
					// starts the chain that ends in OnPromoComplete, which shows it. Promo is
					// shown only in Visible. SansPromoVisible hides it.
					if (IsExpired || forceReload) {
						DebugUtil.Log ("Reload promo Content, forceReload: "+forceReload+", IsExpired: "+IsExpired);
						Promo.Clear();
						Service.Clear();
						Service.Load();
					} else {
						TurnPromoContentOn(true);
					}
				} else {
					TurnPromoContentOff(false);
				}
			}
		}
			
		#endregion
		#region Analytics

		public void SendEventAppStarted () {
			// On the first launch the key is missing, so it starts at 0 and is reported as count
			// 1.
			if (!PlayerPrefs.HasKey (PlayerPrefsNumberOfLaunchesKey)) {
				PlayerPrefs.SetInt (PlayerPrefsNumberOfLaunchesKey, 0);
			}

			int numberOfLaunches = PlayerPrefs.GetInt (PlayerPrefsNumberOfLaunchesKey);

			numberOfLaunches += 1;

			// Store the updated value back in the prefs
			PlayerPrefs.SetInt(PlayerPrefsNumberOfLaunchesKey, numberOfLaunches);
			// Saves immediately, so the count survives even if the app is killed before a normal
			// save.
			PlayerPrefs.Save ();

			var properties = new Dictionary<string, object> {
				{MixPanelPropertyNumberOfLaunchesCountKey,numberOfLaunches}
			};

			Analytics.TrackEvent (MixpanelConstants.EventAppStarted, properties);
		}

		#endregion

		#endregion // Events



		//////////////
		#region Public Methods
		//////////////


		// Shows the Gui
		// Parameters:
		// animated - whether the gui should animate upon appearing or not
		public void ShowGUI(bool animated, bool hidePromo = false) {
			// Runs one-time setup if it has not yet run. Because setup happens before State
			// becomes visible, its own show calls only log, and the reloads below do the actual
			// showing.
			OnApplicationStart ();
			State = (hidePromo ? ControllerState.SansPromoVisible : ControllerState.Visible);

			ReloadParentsContent(false);
			ReloadSettingsContent();
			ReloadPromoContent(false);
		}

		// Hides the gui
		// Parameters:
		// animated - whether the gui should animate upon appearing or not
		public void HideGUI(bool animated) {
			DebugUtil.Log("Controller.HideGUI()");
			// State changes first, so any later reload or turn-on request is refused until ShowGUI
			// runs again.
			State = ControllerState.Hidden;
			TurnSettingsContentOff(animated);
			TurnParentsContentOff(animated);
			TurnPromoContentOff(animated);
		}

		void OnApplicationFocus(bool focusStatus) {
			DebugUtil.Log(string.Format("Controller.OnApplicationFocus(OnApplicationFocu{0})", focusStatus));
		}

		// OnApplicationPause(true) => The screen has turned off or some other thing has happpened that turns off the game
		// In this case we need to disable the side-swiping gui
		void OnApplicationPause(bool paused) {
			DebugUtil.Log("Controller.OnApplicationPause(" + paused + ").ControllerState: " + State );
			// Pause and resume matter only while the tiles are visible. In the Hidden,
			// Uninitialized or Starting states nothing happens.
			if (State == ControllerState.Visible || State == ControllerState.SansPromoVisible) {
                if (paused) {
					TurnPromoContentOff (false);
					// An open parents web view keeps its tile state across the pause.
					if (!Native.isParentsWebViewVisible) {
						DebugUtil.Log ("Controller.OnApplicationPause-> IS PARENTS WEB VIEW VISIBLE => NO - Turn Content Off!");
						TurnParentsContentOff(false);
					}
				} else {
					// onApplicationPause(false) => the application has returned from a pause or resync'd after being off for a while
					// both show cases are relevant to us. 
						// In the first case we want to reenable the sideswiping gui if the webview isnt open
						// In the second case we want to reload all our content since its too old to be of use 
						// Also we want to reappear all our buttons which had been disabled in the onApplicationPause(true) call
						if (Native.isParentsWebViewVisible || Native.isPromoWebViewVisible) {
							// Keeps the audio silent on resume while a web view still covers the
							// app.
							AudioListener.volume = 0;
						}

                    if (Native.isParentsWebViewVisible)
                    {
                        DebugUtil.Log("Controller.OnApplicationPause-> For parents IS VISIBLE");
                        // A reload now would run under the open view, so it is deferred to
                        // InvokeOnParentsWebViewDidDisappear.
                        ShouldReloadParentsAfterWebViewClose = true;
                    }else if (Parents.ForParentsEnabled){
                        DebugUtil.Log("Controller.OnApplicationPause-> turn for parents content on");
                        TurnParentsContentOn(false);
                    }else{
						DebugUtil.Log("Controller.OnApplicationPause-> turn for parents content off");
                        TurnParentsContentOff(false);
                    }
                    if (Native.isPromoWebViewVisible) {
						DebugUtil.Log("Controller.OnApplicationPause-> ShouldReloadPromoAfterWebViewClose=>TRUE");
						ShouldReloadPromoAfterWebViewClose = true;
						}else{
							DebugUtil.Log("Controller.OnApplicationPause-> ReloadPromoContent");
							// Forces a fresh download when PromoData, or its image URL, is missing
							// or empty. Otherwise the expiry check inside ReloadPromoContent
							// decides whether to reload.
							if(Promo.IsEnabled)
							                         	ReloadPromoContent((Service.PromoData == null || Service.PromoData.ImageUrl == null || Service.PromoData.ImageUrl.Length == 0));
                            else {
								TurnPromoContentOff (false);
							}
						}
					ReloadSettingsContent();
				}
			} else {
				DebugUtil.Log("Controller.OnApplicationPause("+paused+")Do Nothing");
			}
		}


		public void OnApplicationStart() {
			DebugUtil.Log(string.Format("Controller.OnApplicationStart(). ControllerState: {0}",State.ToString())); 
			// Setup runs only from Uninitialized, so the handlers below are subscribed exactly
			// once even though ShowGUI calls this every time.
			if (State == ControllerState.Uninitialized) {
				State = ControllerState.Starting;
				SendEventAppStarted ();

				// Starts timing the app-closed event, so its later tracking carries a duration.
				Analytics.TimeEvent(MixpanelConstants.EventAppClosed);

                DebugUtil.Log("Controller.OnApplicationStart.TurnSettingsContentOn");
				TurnSettingsContentOn(true);

				Promo.Clear();
				// Handlers are attached after Clear. Their completion drives the Service to Promo
				// to tile sequence.
				Promo.OnComplete += OnPromoComplete;
				Promo.OnError += OnPromoError;

				Service.Clear();
				Service.OnComplete += OnServiceComplete;
				Service.OnError += OnServiceError;

				if (ParentsEnabled)
				{
                    DebugUtil.Log("Controller.OnApplicationStart.TurnParentsContentOn");
					TurnParentsContentOn (true);
				}

				DebugUtil.Log(string.Format(
					"Promo is enabled: {0}. Will{1}call this.Service.Load()", 
					PromoEnabled, (PromoEnabled ? " " : " not ")));

				if (Promo.IsEnabled)
				{
					// Starts the download chain: OnServiceComplete loads Promo, and
					// OnPromoComplete shows the tile.
					Service.Load();
				}

				// Starting is visible only during this setup. The turn-on helpers treat it like
				// any non-visible state.
				State = ControllerState.Started;
			}
		}
		#endregion // Public Methods


		//////////////
		#region Event Handlers
		//////////////
		private void OnAudioFocusChange(string message){
		}

		private void OnSettingsTap() {
			// The gesture initializer prefab is created before the lock opens and destroyed in the
			// lock callback.
			var lockInitializer = Resources.Load<GameObject>("AndroidGestures/AK Finger Gestures Initializer");
			var lockInitializerInstance = Instantiate(lockInitializer) as GameObject;
			disableGui ();
			Analytics.TrackEvent (MixpanelConstants.EventSettingsClicksHomeScreenIcon);
			// The callback re-enables the tiles whatever the outcome, records the outcome with
			// context "settings", and opens native settings only on success.
			ParentalLock.Show((bool success) => {
				enableGui();
				if (success) {
					Analytics.TrackEvent ("Lock Screen - Impression", new Dictionary<string,object>(){{"unlocks","yes"},{"context","settings"}});
					var settingsString = AndroidSettings.GetSettingsString();
					DebugUtil.Log("Showing settings for " + settingsString);
					Native.ShowSettings(settingsString);
				} else {
					Analytics.TrackEvent ("Lock Screen - Impression", new Dictionary<string,object>(){{"unlocks","no"},{"context","settings"}});
				}
				DestroyImmediate(lockInitializerInstance);
			});
		}

		private void OnParentsTap() {
			Analytics.TrackEvent(MixpanelConstants.EventForParentsClicksHomeScreenIcon);
			var lockInitializer = Resources.Load<GameObject>("AndroidGestures/AK Finger Gestures Initializer");
			var lockInitializerInstance = Instantiate(lockInitializer) as GameObject;
			disableGui ();
			// On success it opens the product's parents URL in the native web view. Any outcome is
			// tracked with context "for parents".
			ParentalLock.Show((bool success) => {
				enableGui();
				if (success) {
					Analytics.TrackEvent ("Lock Screen - Impression", new Dictionary<string,object>(){{"unlocks","yes"},{"context","for parents"}});
					Native.OpenParentsWebView(ProductInfo.ParentsUrl, false);
				} else {
					Analytics.TrackEvent ("Lock Screen - Impression", new Dictionary<string,object>(){{"unlocks","no"},{"context","for parents"}});
				}
				DestroyImmediate(lockInitializerInstance);
			});
		}

		private void OnParentsDeferred(string url) {
			// Forwards ProductInfo.ParentsUrl to subscribers and ignores the url argument. It does
			// nothing when there are no subscribers.
			if (DeferOpenWebView != null && DeferOpenWebView.GetInvocationList().Length > 0) {
				DeferOpenWebView(ProductInfo.ParentsUrl);
			}
		}

		private void OnParentsComplete(Parents parents) {
			TurnParentsContentOn(true);
		}

		private void OnParentsError(Parents parents) {
			DebugUtil.Log("Controller.OnParaentsError: " + parents.Error);
			TurnParentsContentOff(false);
		}

		private void OnPromoTap(string data) {
			DebugUtil.Log("Controller->OnPromoTap()");
			Analytics.TrackEvent (MixpanelConstants.EventXPromoClicksHomeScreenIcon);
			// Opens the page URL from the last loaded promo data.
			Native.OpenWebView(Service.PromoData.PageUrl);
		}
			
		private  void OnPromoComplete(Promo promo, string message) {
			DebugUtil.Log("OnPromoComplete");
			TurnPromoContentOn(true);
		}

		private void OnPromoError(Promo promo, string error) {
			if (promo != null) {
				// When a Promo is passed, its own Error replaces the message argument in the log.
				error = promo.Error;
			}
			DebugUtil.Log("Controller.OnPromoError: " + error);
			TurnPromoContentOff(false);
		}

		private void OnServiceComplete(Service service) {
			DebugUtil.Log("Controller.OnServiceComplete()");
			// Second step of the chain: promo assets load only after the service data has arrived.
			Promo.Load();
		}

		private void OnServiceError(Service service) {
			// Only logs the error, so the promo tile keeps its current state.
			DebugUtil.Log("Controller.OnServiceError: " + service.Error);
		}
		#endregion // Event Handlers
			
		//////////////
		#region Private Methods
		//////////////

		private void TurnSettingsContentOn(bool animated) {
            DebugUtil.Log("Controller.TurnSettingsContentOn: ");
			// Forces the tile off, even outside the visible states, when the platform is not
			// Android or there are no settings to show.
			if (!SettingsEnabled || AndroidSettings.IsEmpty()) {
				Settings.TurnContentOff(false);
				return;
			}

			if (State == ControllerState.Visible || State == ControllerState.SansPromoVisible) {
				Settings.TurnContentOn(animated);
                DebugUtil.Log("Controller.TurnSettingsContentOn: 0");
			} else {
				DebugUtil.Log("ControllerState not right for showing settings: " + State.ToString());
			}
		}

		private void TurnSettingsContentOff(bool animated) {
			// Animates only when settings are enabled.
			Settings.TurnContentOff(SettingsEnabled && animated);
		}

        private void TurnParentsContentOn(bool animated)
        {
            // Returns silently without hiding anything already shown.
            if (!ParentsEnabled)
            {
                return;
            }

            if (State == ControllerState.Visible || State == ControllerState.SansPromoVisible)
            {
                Parents.TurnContentOn(animated);
                DebugUtil.Log("Controller.TurnParentsContentOn: 0");
            }
            else
            {
                DebugUtil.Log("ControllerState not right for showing Parents: " + State.ToString());
            }
        }

		private void TurnParentsContentOff(bool animated) {
			Parents.TurnContentOff(animated);
		}
			
		private void TurnPromoContentOn(bool animated) {
			DebugUtil.Log("Controller.TurnPromoContentOn("+animated+")"); 
			DebugUtil.Log("Controller.TurnPromoContentOn=>ControllerState:"+State);
            // A promo disabled by the product or by the component is hidden immediately and never
            // tracked.
            if (!PromoEnabled || !Promo.IsEnabled) {
				Promo.TurnContentOff(false);
				return;
			}

			if (State == ControllerState.Visible) {
				DebugUtil.Log("Controller.TurnPromoContentOn=>Promo.State:"+Promo.State); 
				// Shows the tile only when loading has finished. PromoData goes through JSON into
				// a dictionary so each of its fields becomes an impression property.
				if (Promo.State == PromoState.Complete) {
					var json = JsonConvert.SerializeObject(Service.PromoData, Formatting.None, Service.CSharpToJsonSettings);
					var properties = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
					Analytics.TrackEvent (MixpanelConstants.EventXPromoImpressionIconOnHomeScreen, properties);
					Promo.TurnContentOn(animated);
				}
			}
			else
			{
				DebugUtil.Log("ControllerState is not Visible. Promo cant turn content on.");
			}
		}

		private void TurnPromoContentOff(bool animated) {
			DebugUtil.Log("Controller.TurnPromoContentOff("+animated+") => ControllerState: " + State.ToString());
			// Animates only when the product enables promos.
			Promo.TurnContentOff(PromoEnabled && animated);
		}

		public void OnWebViewCustomLink(string url)
		{
			DebugUtil.Log("MelreDor.Controller -> OnWebViewCustomLink: " + url);
			// Passes custom web view links to subscribers. Without subscribers the link is
			// dropped.
			if (OnWebNavigation != null) {
				OnWebNavigation (url);
			}
		}

		public void ShowParentalLock(Action successAction, Action canceledOrFailedAction)
		{
			// Stores the callbacks statically. A second call before the first lock closes replaces
			// the actions that the first lock's callback will run.
			Controller.successAction = successAction;
			Controller.canceledOrFailedAction = canceledOrFailedAction;
			var lockInitializer = Resources.Load<GameObject>("AndroidGestures/AK Finger Gestures Initializer");
			var lockInitializerInstance = Instantiate(lockInitializer) as GameObject;
			ParentalLock.Show((bool success) => {
				// Destroys the gesture initializer before running the chosen action. Unlike the
				// tile taps, this path does not disable or re-enable the tiles.
				DestroyImmediate(lockInitializerInstance);
				var action = success ? Controller.successAction : Controller.canceledOrFailedAction;
				if (action != null) {
					action.Invoke();
				}
			});
		}
		#endregion // Private Methods
	}
}
