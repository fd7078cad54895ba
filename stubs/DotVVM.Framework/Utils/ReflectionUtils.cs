// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Framework.Utils
{
    public static class ReflectionUtils
    {
        private static readonly HashSet<Type> numericTypes = new HashSet<Type>
        {
            typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal)
        };

        /// <summary>Whether the type is one of the built-in numeric types (nullable ones included).</summary>
        public static bool IsNumericType(Type type)
        {
            if (type == null) return false;
            return numericTypes.Contains(Nullable.GetUnderlyingType(type) ?? type);
        }

        /// <summary>The assembly's types that could be loaded; a partly loadable assembly gives those it has.</summary>
        public static IEnumerable<Type> GetLoadableTypes(this System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
