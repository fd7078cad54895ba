using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods
{
    /// <summary>
    /// IsNot returns true for a null object, while both Is overloads treat null as not matching.
    /// </summary>
    public static class FunctionalExtensions
    {
        /// <summary>
        /// The indexer throws KeyNotFoundException when the key is absent.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key) =>
            dictionary[key];

        /// <summary>
        /// A missing key yields default(TValue), such as null or 0. That result can't be told apart
        /// from a stored default value.
        /// </summary>
        public static TValue? GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary,
            TKey key) =>
            dictionary.TryGetValue(key, out var value) ? value : default(TValue);

        /// <summary>
        /// Performs an action on object while retaining the object (fluent calling convention).
        /// </summary>
        public static TTarget ApplyAction<TTarget>(this TTarget target, Action<TTarget> outerAction)
        {
            // The same instance is returned, so calls can be chained.
            outerAction(target);
            return target;
        }

        /// <summary>
        /// Performs a function on an object while retaining the results of the function (as it's named).
        /// </summary>
        public static TResult Apply<TTarget, TResult>(this TTarget target, Func<TTarget, TResult> outerFunction) =>
            outerFunction(target);

        /// <summary>
        /// Fluently cast type (throws an exception if cast is unsuccessful).
        /// </summary>
        public static TOut CastTo<TOut>(this object original) where TOut : class => (TOut)original;

        /// <summary>
        /// Fluently cast type (returns null if cast is unsuccessful).
        /// </summary>
        public static TOut As<TOut>(this object original) where TOut : class => original as TOut;

        /// <summary>
        /// Checks the type (fluent way). - null is T
        /// </summary>
        public static bool IsNot<T>(this object obj) where T : class => !(obj is T);

        /// <summary>
        /// Checks the type (fluent way).
        /// </summary>
        public static bool Is<T>(this object obj) where T : class => obj is T;

        /// <summary>
        /// Checks the type and perform an transformation (as not null + action).
        /// </summary>
        public static void Is<T>(this object obj, Action<T> action) where T : class
        {
            // The action runs only for a non-null instance of T. A null obj or a mismatched type
            // does nothing.
            var node = obj.As<T>();
            if (node != null) action(node);
        }
    }
}
