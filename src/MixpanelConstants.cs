/*
 * Holds the event names sent to Mixpanel through Analytics. The tests look events up by these
 * exact strings, so renaming one changes both the reports and the lookups.
 */
namespace MelreDor {
	public static class MixpanelConstants {
		public const string EventAppStarted = "App Started";
		public const string EventAppClosed = "App Closed";
		public const string EventSettingsClicksHomeScreenIcon = "Settings - Clicks Icon On Home Screen";
		public const string EventForParentsClicksHomeScreenIcon = "For Parents - Clicks Icon On Home Screen";
		public const string EventXPromoClicksHomeScreenIcon = "XPromo - Clicks Icon On Home Screen";
		public const string EventXPromoImpressionIconOnHomeScreen = "XPromo - Impression Icon On Home Screen";
	}
}
