using System;
using System.Collections;
using UnityEngine;

namespace MelreDor {
	public enum PromoState {
		Unknown,
		Loading,
		Complete,
		Error
	}

	// The promo tile: loads the image of the cross-promo data into the native tile.
	public class Promo : Tile {
		public event Action<Promo, string> OnComplete;
		public event Action<Promo, string> OnError;

		public PromoState State { get; private set; }
		public string Error { get; private set; }

		// The user's setting for the promo tile, written by the Android settings screen; on when unset.
		public bool IsEnabled {
			get { return PlayerPrefs.GetInt(AndroidSettings.PromoEnabledKey, 1) != 0; }
		}

		public void Load() {
			StartCoroutine(LoadImage());
		}

		public void Clear() {
			StopAllCoroutines();
			State = PromoState.Unknown;
			Error = null;
		}

		private IEnumerator LoadImage() {
			State = PromoState.Loading;
			var imageUrl = Controller.Instance.Service.PromoData.ImageUrl;
			var www = new WWW(imageUrl);
			yield return www;
			if (www.error != null) {
				Error = "The promo image could not be downloaded: " + www.error;
				State = PromoState.Error;
				if (OnError != null) {
					OnError.Invoke(this, Error);
				}
				yield break;
			}

			Controller.Instance.Native.SetPromoImage(www.bytes);
			State = PromoState.Complete;
			if (OnComplete != null) {
				OnComplete.Invoke(this, "Loaded " + imageUrl);
			}
		}
	}
}
