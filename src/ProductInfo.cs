using UnityEngine;

namespace TelvelixPlatform {
	// Its member names must match ServiceMode's, which Controller parses from them.
	public enum CrossPromoAPI {
		Disabled,
		Enabled
	}

	// The product's settings, shipped by the game as Resources/ProductInfo/<bundle id>.
	public class ProductInfo : ScriptableObject {
		public bool ParentsEnabled;
		public bool PromoEnabled;
		public CrossPromoAPI CrossPromoAPI;
		public string ParentsUrl;
		// The address of the cross-promo data.
		public string CrossPromoUrl;
	}
}
