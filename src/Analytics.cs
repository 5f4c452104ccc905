using System.Collections.Generic;
using UnityEngine;

namespace MelreDor {
	// Passes the package's events to Mixpanel.
	public class Analytics : MonoBehaviour {
		public void TrackEvent(string eventName) {
			Mixpanel.Track(eventName);
		}

		public void TrackEvent(string eventName, Dictionary<string, object> properties) {
			Mixpanel.Track(eventName, properties);
		}

		public void TimeEvent(string eventName) {
			Mixpanel.StartTimedEvent(eventName);
		}

		// The App Closed timer started with the app makes this event report the session's length.
		private void OnApplicationQuit() {
			TrackEvent(MixpanelConstants.EventAppClosed);
		}
	}
}
