using UnityEngine;

namespace MelreDor {
	public class Parents : Tile {
		public string Error { get; private set; }

		// The user's setting for the parents tile, written by the Android settings screen; on when unset.
		public bool ForParentsEnabled {
			get { return PlayerPrefs.GetInt(AndroidSettings.ParentsEnabledKey, 1) != 0; }
		}

		public void Clear() {
			Error = null;
		}
	}
}
