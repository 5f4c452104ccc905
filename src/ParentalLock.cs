using System;

namespace MelreDor {
	public enum SwipeDirection {
		Up,
		Down,
		Left,
		Right
	}

	// The parental lock: a two-finger swipe in a direction picked at random, a gesture that a young
	// child is unlikely to make. The lock screen shows Direction; the gesture recognizer reports each
	// swipe to OnSwipe.
	public static class ParentalLock {
		public const int FingerCount = 2;
		private static readonly Random s_Random = new Random();
		private static Action<bool> s_OnDone;

		public static SwipeDirection Direction { get; private set; }

		public static void Show(Action<bool> onDone) {
			Direction = (SwipeDirection)s_Random.Next(4);
			s_OnDone = onDone;
			DebugUtil.Log("ParentalLock.Show: swipe " + Direction + " with " + FingerCount + " fingers");
		}

		// The asked swipe unlocks; any other fails. Either answers once.
		public static void OnSwipe(SwipeDirection direction, int fingerCount) {
			var onDone = s_OnDone;
			s_OnDone = null;
			if (onDone != null) {
				onDone.Invoke(direction == Direction && fingerCount == FingerCount);
			}
		}
	}
}
