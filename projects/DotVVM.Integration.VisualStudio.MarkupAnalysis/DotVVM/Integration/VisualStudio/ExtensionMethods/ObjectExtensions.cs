/*
 * Classifies a boxed value by exact type: the eight built-in integer types count as integers,
 * while float, double and decimal count as floating numbers. Null and char return false.
 */
namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    internal static class ObjectExtensions
    {
        public static bool IsIntegerNumber(this object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong;
        }

        public static bool IsFloatingNumber(this object value)
        {
            return value is float || value is double || value is decimal;
        }
    }
}
