using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace MelreDor
{
	public class DebugUtil
	{
		public static readonly string prefix = "PrideTixUnity->";

		public static void Log(string message) {
#if TELVELIX_UTILS_DEBUG
			message = prefix + message;
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				message = GetStackInfo() + " => " + message;
			}
			UnityEngine.Debug.Log(message);
#endif
		}

		public static void Log(string message, UnityEngine.Object context) {
#if TELVELIX_UTILS_DEBUG
			UnityEngine.Debug.Log(prefix + message, context);
#endif
		}

		public static void LogError(string message) {
#if TELVELIX_UTILS_DEBUG
			UnityEngine.Debug.LogError(prefix + message);
#endif
		}

		public static void LogError(string message, UnityEngine.Object context) {
#if TELVELIX_UTILS_DEBUG
			UnityEngine.Debug.LogError(prefix + message, context);
#endif
		}

		public static void LogWarning(string message) {
#if TELVELIX_UTILS_DEBUG
			UnityEngine.Debug.LogWarning(prefix + message);
#endif
		}

		public static void LogWarning(string message, UnityEngine.Object context) {
#if TELVELIX_UTILS_DEBUG
			UnityEngine.Debug.LogWarning(prefix + message, context);
#endif
		}

		public static void LogException(Exception exception) {
#if TELVELIX_UTILS_DEBUG
			UnityEngine.Debug.LogException(exception);
#endif
		}

		public static void LogException(Exception exception, UnityEngine.Object context) {
#if TELVELIX_UTILS_DEBUG
			UnityEngine.Debug.LogException(exception, context);
#endif
		}

		public static void LogWithCallerInfo(string message = "") {
#if TELVELIX_UTILS_DEBUG
			UnityEngine.Debug.LogWarning(prefix + GetStackInfo() + (message != "" ? (" ==> " + message) : ""));
#endif
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetStackInfo() {
			var st = new StackTrace();
			var sf = st.GetFrame(2);
			var declaringType = sf.GetMethod().DeclaringType;
			return string.Format("{0}.{1} -> {2}", declaringType.Namespace, declaringType.Name, sf.GetMethod().Name);
		}
	}
}
