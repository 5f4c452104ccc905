/*
 * Fetches the cross-promo data and keeps it until Clear. Load starts a coroutine only when no load
 * is running and no data is held. The coroutine fails at once when the controller's ServiceMode is
 * Disabled. Otherwise it downloads the product's CrossPromoUrl, reads the body as snake_case JSON
 * into PromoData, stamps Timestamp and raises OnComplete. Each failure goes through Fail, which
 * clears the loading flag, stores Error and raises OnError; Clear drops data, error and timestamp
 * so the next Load downloads again.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace MelreDor {
	// Its member names must match CrossPromoAPI's, which Controller parses into it.
	public enum ServiceMode {
		Disabled,
		Enabled
	}

	public class PromoData {
		public string ImageUrl;
		public string PageUrl;
	}

	// Downloads the cross-promo data from the product's CrossPromoUrl.
	public class Service : MonoBehaviour {
		// The server's names are snake_case: image_url, page_url.
		public static readonly JsonSerializerSettings CSharpToJsonSettings = new JsonSerializerSettings {
			ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() }
		};

		public event Action<Service> OnComplete;
		public event Action<Service> OnError;

		private bool m_Loading;

		public PromoData PromoData { get; private set; }
		public string Error { get; private set; }
		// Recorded on Time.realtimeSinceStartup, which Controller compares it against.
		public float Timestamp { get; private set; }

		public void Load() {
			// Repeated calls during a download, or after data has been read, do nothing until
			// Clear runs.
			if (m_Loading || PromoData != null) {
				return;
			}
			m_Loading = true;
			StartCoroutine(LoadPromoData());
		}

		public void Clear() {
			StopAllCoroutines();
			m_Loading = false;
			PromoData = null;
			Error = null;
			Timestamp = 0;
		}

		private IEnumerator LoadPromoData() {
			if (Controller.Instance.ServiceMode == ServiceMode.Disabled) {
				Fail("The cross-promo service is disabled for this product.");
				yield break;
			}

			var www = new WWW(Controller.Instance.ProductInfo.CrossPromoUrl);
			yield return www;
			if (www.error != null) {
				Fail("The promo data could not be downloaded: " + www.error);
				yield break;
			}

			try {
				PromoData = JsonConvert.DeserializeObject<PromoData>(www.text, CSharpToJsonSettings);
			} catch (JsonException e) {
				DebugUtil.LogException(e);
			}
			// Null covers both a caught JsonException and a body that is JSON null or empty.
			if (PromoData == null) {
				Fail("The promo data could not be read: " + www.text);
				yield break;
			}

			m_Loading = false;
			Timestamp = Time.realtimeSinceStartup;
			if (OnComplete != null) {
				OnComplete.Invoke(this);
			}
		}

		private void Fail(string error) {
			m_Loading = false;
			Error = error;
			DebugUtil.LogError("Service: " + error);
			if (OnError != null) {
				OnError.Invoke(this);
			}
		}
	}
}
