// Stands in for UnityEngine.Time: a fixed frame delta scaled by timeScale.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		internal const float frameDelta = 1f / 30f;
		internal static double now;
		internal static float delta = frameDelta;
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float timeScale = 1f;

		public static float time { get { return (float)now; } }
		public static float deltaTime { get { return delta; } }
		/// <summary>
		/// Read-only and scaled by timeScale, unlike Unity, where it is settable and unscaled.
		/// </summary>
		public static float fixedDeltaTime { get { return frameDelta * timeScale; } }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		public static int frameCount { get; internal set; }
	}
}
