/*
 * Names the controller's stages: before start, starting, started, shown, hidden.
 */
namespace MelreDor {
	public enum ControllerState {
		Uninitialized,
		Starting,
		Started,
		Visible,
		SansPromoVisible,
		Hidden
	}
}
