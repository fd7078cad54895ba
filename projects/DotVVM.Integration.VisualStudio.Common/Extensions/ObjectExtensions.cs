/*
 * Classifies a boxed value as an integer or non-integer number by runtime type tests.
 */
namespace DotVVM.Integration.VisualStudio.Common.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Covers the eight built-in integer types; null, char and enum values give false.
        /// </summary>
        public static bool IsInteger(this object value) => value is sbyte || value is byte ||
                                                           value is short || value is ushort ||
                                                           value is int || value is uint ||
                                                           value is long || value is ulong;

        public static bool IsDecimal(this object value) => value is double || value is float || value is decimal;
    }
}
