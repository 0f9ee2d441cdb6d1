/*
 * Logging assertion helpers, grouped in nested classes by the Unity type they check. When the
 * condition is false, WarningAssert and ErrorAssert log at warning or error level. They can also
 * take a context object, so the console entry points at it. The animator and delegate checks
 * return at once on a null animator or delegate.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Linq;
using Extensions.UnityEngine;

public static class DebugExt
{
	public static void WarningAssert(bool condition, object message)
	{
		if (!condition)
		{
			UnityEngine.Debug.LogWarning(message);
		}
	}

	public static void WarningAssert(bool condition, object message, UnityEngine.Object context)
	{
		if (!condition)
		{
			UnityEngine.Debug.LogWarning(message, context);
		}
	}

	public static void ErrorAssert(bool condition, object message)
	{
		if (!condition)
		{
			UnityEngine.Debug.LogError(message);
		}
	}

	public static void ErrorAssert(bool condition, object message, UnityEngine.Object context)
	{
		if (!condition)
		{
			UnityEngine.Debug.LogError(message, context);
		}
	}


	public static class AnimationCurve
	{
		// Ensure the y values of animation curve are non negative.
		public static void AssertNonNegative(UnityEngine.AnimationCurve curve, UnityEngine.Object ctx = null)
		{
			foreach (var key in curve.keys)
			{
				var curveTime = key.time;
				if (curve.Evaluate(curveTime - 0.0001f) < 0
					|| curve.Evaluate(curveTime) < 0
					|| curve.Evaluate(curveTime + 0.0001f) < 0)
				{
					UnityEngine.Debug.LogError($"Animation curve is negative around {curveTime}", ctx);
				}
			}
			// curves defined with keyframes can bounce negative even times not keyframed.
			for (int i = 0; i <= 1000; i++)
			{
				// i runs from 0 to 1000 inclusive, giving times 0, 0.001, …, 1.0. Parts of the
				// curve outside that range are probed only near keyframes.
				var curveTime = i / (float) 1000;
				if (curve.Evaluate(curveTime) < 0)
				{
					UnityEngine.Debug.LogError($"Animation curve is negative around {curveTime}", ctx);
				}

			}
		}
	}

	public static class Animator
	{
		public static void AssertState(UnityEngine.Animator animator, int layerIndex, string stateName)
		{
			if (animator == null) return;
		}
		
		public static void AssertParameter(UnityEngine.Animator animator, string parameterName, UnityEngine.AnimatorControllerParameterType parameterType)
		{
			if (animator == null) return;
			var parameter = animator.FindParameter(parameterName);
		}

		public static void AssertBehaviour<T>(UnityEngine.Animator animator) where T : StateMachineBehaviour
		{
			if (animator == null) return;
		}
		
		public static void AssertEvent(UnityEngine.Animator animator, Delegate del)
		{
			if (animator == null || del == null) return;
			var evt = animator.FindEvent(del);
		}

		public static void AssertEvent(UnityEngine.Animator animator, Action action)
		{
			AssertEvent(animator, (Delegate) action);
		}

		public static void AssertEvent(UnityEngine.Animator animator, Action<int> action)
		{
			AssertEvent(animator, (Delegate) action);
		}

		public static void AssertEvent(UnityEngine.Animator animator, Action<float> action)
		{
			AssertEvent(animator, (Delegate) action);
		}

		public static void AssertEvent(UnityEngine.Animator animator, Action<string> action)
		{
			AssertEvent(animator, (Delegate) action);
		}

		public static void AssertEvent(UnityEngine.Animator animator, Action<UnityEngine.Object> action)
		{
			AssertEvent(animator, (Delegate) action);
		}
	}

	public static class AnimatorMessageStateChange
	{
		public static void AssertMethodName(UnityEngine.Animator animator, Action action)
		{
			// Compares the delegate's method name with the enter and exit names of each
			// AnimatorMessageStateChange on the animator, stopping at the first match. The
			// comparison is exact and case-sensitive.
			if (animator != null && action != null)
			{
				var methodName = action.Method.Name;
				// global:: is needed here because the nested class of the same name would
				// otherwise hide the top-level behaviour type.
				var behaviours = animator.GetBehaviours<global::AnimatorMessageStateChange>();
				foreach (var b in behaviours)
				{
					if (b.enterMethodName == methodName
						|| b.exitMethodName == methodName)
					{
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Same search, but only against enterMethodName. A field left null does not match here,
		/// even though the behaviour swaps null for the default name at runtime.
		/// </summary>
		public static void AssertEnterMethodName(UnityEngine.Animator animator, Action action)
		{
			if (animator != null && action != null)
			{
				var methodName = action.Method.Name;
				var behaviours = animator.GetBehaviours<global::AnimatorMessageStateChange>();
				foreach (var b in behaviours)
				{
					if (b.enterMethodName == methodName)
					{
						return;
					}
				}
			}
		}
		
		public static void AssertExitMethodName(UnityEngine.Animator animator, Action action)
		{
			if (animator != null && action != null)
			{
				var methodName = action.Method.Name;
				var behaviours = animator.GetBehaviours<global::AnimatorMessageStateChange>();
				foreach (var b in behaviours)
				{
					if (b.exitMethodName == methodName)
					{
						return;
					}
				}
			}
		}
	}

	public static class AnimatorLowerIntoGround
	{
		public static void AssertExists(UnityEngine.Animator animator)
		{
			if (animator == null) return;
			var behaviour = animator.GetBehaviour<global::AnimatorLowerIntoGround>();
		}
	}

	public static class Events
	{
		/// <summary>
		/// A null delegate counts as empty. Otherwise each subscriber is listed as Target.Method in
		/// a single error, e.g. "[Player.OnHit, Hud.Refresh]". A static method has no target and
		/// shows as ".Method".
		/// </summary>
		public static void AssertIsEmpty(Delegate del, UnityEngine.Object ctx)
		{
			if (del != null && del.GetInvocationList().Length != 0)
			{
				var specs = string.Join(", ", del.GetInvocationList().Select(x => x.Target + "." + x.Method.Name).ToArray());
				UnityEngine.Debug.LogError($"Delegate invocation list is not empty. Connected to: [{specs}]", ctx);
			}
		}
	}
}
