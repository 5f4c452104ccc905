using UnityEngine;

namespace TelvelixPlatform {
	public static class PlatformUtil {
		// The game's ProductInfo asset for this bundle id, or null.
		public static ProductInfo GetActiveProductInfo(string bundleId) {
			return Resources.Load<ProductInfo>("ProductInfo/" + bundleId);
		}
	}
}
