using System.Collections.Generic;

namespace Extensions.System.Collections.Generic
{
    /// <summary>
    /// Helpers for sequences.
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// An empty sequence of T; the same instance every time, so returning it allocates nothing.
        /// </summary>
        public static IEnumerable<T> Empty<T>()
        {
            return EmptySequence<T>.Instance;
        }

        static class EmptySequence<T>
        {
            public static readonly T[] Instance = new T[0];
        }
    }
}
