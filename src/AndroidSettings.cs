using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelreDor {
	// The user's settings that the native Android settings screen shows: a switch for each tile that
	// the product has. The screen writes the keys back to PlayerPrefs.
	public static class AndroidSettings {
		public const string PromoEnabledKey = "promoEnabled";
		public const string ParentsEnabledKey = "forParentsEnabled";

		// A JSON object of each setting's PlayerPrefs key and its current value.
		public static string GetSettingsString() {
			return JsonConvert.SerializeObject(GetSettings());
		}

		public static bool IsEmpty() {
			return GetSettings().Count == 0;
		}

		private static Dictionary<string, bool> GetSettings() {
			var controller = Controller.Instance;
			var settings = new Dictionary<string, bool>();
			if (controller.ProductInfo.PromoEnabled) {
				settings[PromoEnabledKey] = controller.Promo.IsEnabled;
			}
			if (controller.ProductInfo.ParentsEnabled) {
				settings[ParentsEnabledKey] = controller.Parents.ForParentsEnabled;
			}
			return settings;
		}
	}
}
