// Stand-in for the Unity engine: UnityEngine.Assertions. A failed assertion throws AssertionException while
// raiseExceptions is true (the default here), else it is logged as an error.
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : UnityException
    {
        readonly string _userMessage;

        public AssertionException(string message, string userMessage) : base(message)
        {
            _userMessage = userMessage;
        }

        public override string Message
        {
            get { return _userMessage != null ? base.Message + "\n" + _userMessage : base.Message; }
        }
    }

    /// <summary>
    /// These methods are always compiled in this stub, whereas Unity marks its Assert methods with
    /// the UNITY_ASSERTIONS conditional symbol, so their calls drop out of builds that lack that
    /// symbol.
    /// </summary>
    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions)
                throw new AssertionException(message, userMessage);
            // With raiseExceptions off, this stub logs the failure as an error, whereas Unity
            // reports it through Debug.LogAssertion.
            Debug.LogError(userMessage != null ? message + "\n" + userMessage : message);
        }

        public static void IsTrue(bool condition) { IsTrue(condition, null); }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
                Fail("Assertion failure. Value was False\nExpected: True", message);
        }

        public static void IsFalse(bool condition) { IsFalse(condition, null); }

        public static void IsFalse(bool condition, string message)
        {
            if (condition)
                Fail("Assertion failure. Value was True\nExpected: False", message);
        }

        // Unity objects compare with their own null rules (a destroyed object is null).
        static bool IsNullValue(object value)
        {
            Object o = value as Object;
            return o is Object ? o == null : value == null;
        }

        public static void IsNull<T>(T value) where T : class { IsNull(value, null); }

        public static void IsNull<T>(T value, string message) where T : class
        {
            if (!IsNullValue(value))
                Fail("Assertion failure. Value was not Null\nExpected: Null", message);
        }

        public static void IsNotNull<T>(T value) where T : class { IsNotNull(value, null); }

        public static void IsNotNull<T>(T value, string message) where T : class
        {
            if (IsNullValue(value))
                Fail("Assertion failure. Value was Null\nExpected: Value was not Null", message);
        }

        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }

        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual))
                Fail("Assertion failure. Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }

        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }

        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual))
                Fail("Assertion failure. Values are equal.\nExpected: " + expected + " != " + actual, message);
        }
    }
}
