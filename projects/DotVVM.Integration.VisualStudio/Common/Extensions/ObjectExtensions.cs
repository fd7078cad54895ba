/*
 * Type tests for boxed numeric values, and helpers that wrap a value in a completed Task; a null
 * value fails both type tests.
 */
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Common.Extensions
{
    public static class ObjectExtensions
    {
        public static bool IsInteger(this object value)
        {
            return value is sbyte
                || value is byte
                || value is short
                || value is ushort
                || value is int
                || value is uint
                || value is long
                || value is ulong;
        }

        public static bool IsDecimal(this object value)
        {
            return value is double || value is float || value is decimal;
        }

        public static Task<T> AsTask<T>(this T value)
        {
            return Task.FromResult(value);
        }

        /// <summary>
        /// The cast to T happens inside this method, so a value of another type throws
        /// InvalidCastException here, not when the task is awaited.
        /// </summary>
        public static Task<T> AsTask<T>(this object value)
        {
            return Task.FromResult((T)value);
        }
    }
}
