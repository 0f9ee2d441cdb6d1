/*
 * Computes points on a path that runs straight from source to target, with a height offset from a
 * curve. The height is the curve value times the straight-line distance times scale. t goes from 0
 * at source to 1 at target.
 */
using UnityEngine;

namespace MathExt.Curves
{
	public static class AnimationVertical
	{
		public static Vector3 GetPosition(Vector3 source, Vector3 target, AnimationCurve curve, float t, float scale = 1f)
		{
			var distance = Vector3.Distance(source, target);

			return GetPosition(source, target, curve, t, distance, scale);
		}
		
		public static Vector3 GetDirection(Vector3 source, Vector3 target, AnimationCurve curve, float t, float scale = 1f)
		{
			var distance = Vector3.Distance(source, target);
			// Samples 0.005 either side of t, clamped to 0 to 1, so at the ends the direction
			// comes from a one-sided difference.
			var sample1 = GetPosition(source, target, curve, Mathf.Max(0f, t - 0.005f), distance, scale);
			var sample2 = GetPosition(source, target, curve, Mathf.Min(1f, t + 0.005f), distance, scale);

			return (sample2 - sample1).normalized;
		}

		public static float GetT(Vector3 source, Vector3 target, AnimationCurve curve, Vector3 position)
		{
			var offset = position - source;
			var direction = target - source;
			direction.y = 0;
			return Vector3.Dot(offset, direction)/direction.sqrMagnitude;
		}


		private static Vector3 GetPosition(Vector3 source, Vector3 target, AnimationCurve curve, float t, float distance, float scale)
		{
			var horizontal = Vector3.Lerp(source, target, t);
			// Example: source (0,0,0), target (10,0,0), a curve value of 0.2 at t 0.5 and scale 1
			// give (5,2,0).
			horizontal.y += curve.Evaluate(t) * distance * scale;
			
			return horizontal;
		}
	}
}
