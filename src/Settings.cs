/*
 * The settings tile, with only Tile's show and hide behaviour.
 */
namespace MelreDor {
	public class Settings : Tile {
	}
}
