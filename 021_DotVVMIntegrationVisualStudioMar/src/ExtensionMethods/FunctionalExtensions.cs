/*
 * Small generic helpers for reading dictionaries, chaining calls fluently, testing and casting
 * types, and building sets. Each is a thin one-line wrapper, so its behaviour on a missing key, a
 * null or a wrong type is that of the underlying C# operator or library call.
 */
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods
{
    public static class FunctionalExtensions
    {
        /// <summary>
        /// Reads through the indexer, so a missing key is left to the dictionary to reject, unlike
        /// GetValueOrDefault below.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary[key];
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return !dictionary.TryGetValue(key, out value) ? default(TValue) : value;
        }

        /// <summary>
        /// Runs the action for its side effects and returns the same target, so calls can keep
        /// chaining.
        /// </summary>
        public static TTarget ApplyAction<TTarget>(this TTarget target, Action<TTarget> outerAction)
        {
            outerAction(target);
            return target;
        }

        public static TResult Apply<TTarget, TResult>(this TTarget target, Func<TTarget, TResult> outerFunction)
        {
            return outerFunction(target);
        }

        /// <summary>
        /// A direct cast: null passes through, and an object of another type throws
        /// InvalidCastException.
        /// </summary>
        public static TOut CastTo<TOut>(this object original)
            where TOut : class
        {
            return (TOut)original;
        }

        public static TOut As<TOut>(this object original) where TOut : class
        {
            return original as TOut;
        }

        /// <summary>
        /// A null object is not of any type, so this returns true for null.
        /// </summary>
        public static bool IsNot<T>(this object obj) where T : class
        {
            return !(obj is T);
        }

        public static bool Is<T>(this object obj) where T : class
        {
            return obj is T;
        }

        /// <summary>
        /// The action runs only when the object is non-null and of type T; otherwise nothing
        /// happens.
        /// </summary>
        public static void Is<T>(this object obj, Action<T> action) where T : class
        {
            var typed = obj.As<T>();
            if (typed != null)
                action(typed);
        }

        /// <summary>
        /// Repeated items collapse into one entry, and a null source throws ArgumentNullException.
        /// </summary>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
        {
            return new HashSet<T>(source);
        }
    }
}
