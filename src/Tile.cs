using UnityEngine;

namespace MelreDor {
	// A tile on the game's home screen: shows and hides the native tile named after its object.
	public class Tile : MonoBehaviour {
		public void TurnContentOn(bool animated) {
			Controller.Instance.Native.SetTileShown(name, true, animated);
		}

		public void TurnContentOff(bool animated) {
			Controller.Instance.Native.SetTileShown(name, false, animated);
		}
	}
}
