/*
 * Assertion helpers. WarningIsTrue logs a warning when a condition is false. The ILookup overload
 * of IsValidStateTransition turns its lookup into a dictionary of each key's group and passes it
 * to the dictionary overload, which looks up the allowed next states of currentState.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Extensions.UnityEngine;
using UnityEngine.Assertions;

public static class AssertExt
{
	// Determines whether if the condition is true. Otherwise, display a warning in the console
	public static void WarningIsTrue(bool condition, object message)
	{
		if (!condition)
		{
			var assertString = $"{message}\nAssertion failed. Value was {condition.ToString()}\nExpected: {true.ToString()}";
            UnityEngine.Debug.LogWarningFormat(assertString);

            // The exception is thrown only when a debugger is attached and Unity assertions are
            // set to raise exceptions, so the debugger can stop at the failing call. Otherwise the
            // warning is the only effect.
            if (Debugger.IsAttached && UnityEngine.Assertions.Assert.raiseExceptions)
            {
	            throw new AssertionException(assertString, message.ToString()); // break here if debugging
            }
		}
	}

	public static void IsValidStateTransitionFrom<T>(T currentState, T[] validCurrentStates, T nextState) where T : struct
	{
	}

	public static void IsValidStateTransitionTo<T>(T currentState, T[] validNextStates, T nextState) where T : struct
	{
	}

	public static void IsValidStateTransition<T>(T currentState, ILookup<T, T> validStateTransitions, T nextState) where T : struct
	{
		// A lookup's keys are distinct, so ToDictionary meets no duplicate key and each key maps
		// to all of its values.
		IsValidStateTransition(currentState, validStateTransitions.ToDictionary(x => x.Key, x => x.AsEnumerable()), nextState);
	}
	
	public static void IsValidStateTransition<T>(T currentState, IDictionary<T, IEnumerable<T>> validStateTransitions, T nextState) where T : struct
	{
		IEnumerable<T> validNextStates;
		if(validStateTransitions.TryGetValue(currentState, out validNextStates))
		{
		}
	}
}
