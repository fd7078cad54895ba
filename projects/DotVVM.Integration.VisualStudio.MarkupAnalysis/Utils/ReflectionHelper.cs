/*
 * Provides reflection shortcuts that reach members by name, including non-public ones, on objects,
 * on types, and on internal Roslyn types. It also includes a lock-guarded cache for finding types
 * across loaded assemblies, and a table mapping Roslyn special types to runtime types. Most
 * getters use null-conditional access and return null when a member is missing. Setters and
 * invokers without that access throw when the lookup fails. FlattenHierarchy adds public and
 * protected static members of base classes, but private fields declared on a base class are not
 * found through the derived runtime type.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Framework.Utils;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils
{
    /// <summary>
    /// There are various problem related to accessing resources from RoslynPad runtime. For example, Assembly.GetTypes
    /// may throw when resources are missing (ReflectionTypeLoadException), or an assembly failes to load at all because 
    /// of unresolved references. These problems are partially workarounded by this helper class and can be further
    /// improved by creating a custom assembly resolver.
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// Type.GetType receives "Type, Assembly" and returns null when nothing is found; that null
        /// is turned into an ArgumentException.
        /// </summary>
        public static Type EnsureType(string typeName, string assemblyName) => Type.GetType($"{typeName}, {assemblyName}") ??
            throw new ArgumentException($"Type <{typeName}> not found in assembly <{assemblyName}>.");


        /// <summary>
        /// Reads the backing field named after the event, as a field-like event has, and walks its
        /// subscribers. Each delegate whose target passes the predicate, and whose method name
        /// matches when one is given, is removed through the event's remove accessor.
        /// GetInvocationList returns a separate array, so removing while looping does not disturb
        /// the loop. A null field value means no subscribers.
        /// </summary>
        public static void RemoveEventHandler(object obj, string eventName,
            Predicate<object> targetObject, string targetMethodName = null)
        {
            var type = obj.GetType();
            var field = type.GetField(eventName, BindingFlags.NonPublic | BindingFlags.Instance);
            var eventInfo = type.GetEvent(eventName);

            var dele = field.GetValue(obj) as MulticastDelegate;
            if (dele == null) return;
            foreach (var d in dele.GetInvocationList())
            {
                if (targetObject(d.Target))
                {
                    if (targetMethodName == null || d.Method.Name == targetMethodName)
                    {
                        eventInfo.RemoveMethod.Invoke(obj, new object[] { d });
                    }
                }
            }
        }
        /// <summary>
        /// A missing field makes the lookup return null, and the chained SetValue then throws.
        /// </summary>
        public static void SetStaticField<TField>(
            Type classType, string fieldName, TField value)
        {
            classType.GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
                .SetValue(null, value);
        }

        /// <summary>
        /// Returns null both for a missing field and for a field holding null.
        /// </summary>
        public static object? GetStaticField(Type classType, string fieldName)
        {
            return classType.GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)?
                .GetValue(null);
        }

        public static void SetField(object instance, string fieldName, object value)
        {
            instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
            .SetValue(instance, value);
        }

        /// <summary>
        /// Delegates to the generic overload with object, so only a missing field or a null value
        /// yields null.
        /// </summary>
        public static object? GetFieldValue(object obj, string fieldName)
        {
            return GetFieldValue<object>(obj, fieldName);
        }

        /// <summary>
        /// The as cast also yields null when the value is not a T, so callers cannot tell a missing
        /// field from a wrong type or a null value.
        /// </summary>
        public static T GetFieldValue<T>(object obj, string fieldName) where T : class
        {
            return obj.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)?
                .GetValue(obj) as T;
        }

        public static object? GetPropertyValue(object obj, string propertyName)
        {
            return GetPropertyValue<object>(obj, propertyName);
        }

        /// <summary>
        /// GetGetMethod(true) accepts a non-public getter. A missing property or getter yields null
        /// instead of throwing.
        /// </summary>
        public static T GetPropertyValue<T>(object obj, string propertyName) where T : class
        {
            return obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)?.GetGetMethod(true)?
                .Invoke(obj, Array.Empty<object>()) as T;
        }

        /// <summary>
        /// Looks up a static method by name alone; an overloaded name makes GetMethod throw
        /// AmbiguousMatchException.
        /// </summary>
        public static object? InvokeMethod(Type type, string methodName, params object[] arguments)
        {
            return type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
                .Invoke(null, arguments);
        }

        /// <summary>
        /// Looks up by name on the object's runtime type, so the same ambiguity rule applies to
        /// overloads.
        /// </summary>
        public static object? InvokeMethod(object obj, string methodName, params object[] arguments)
        {
            return obj.GetType()
                .GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | (obj == null ? BindingFlags.Static : BindingFlags.Instance))
                .Invoke(obj, arguments);
        }

        /// <summary>
        /// The method is static, so Invoke ignores obj as a target; obj only supplies the type to
        /// search.
        /// </summary>
        public static object? InvokeStaticMethod(object obj, string methodName, params object[] arguments)
        {
            return obj.GetType().GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
               .Invoke(obj, arguments);
        }

        /// <summary>
        /// Picks the first method with the given name and parameter count without comparing
        /// argument types. GetMethods has no guaranteed order, so same-arity overloads may resolve
        /// either way. No match makes First throw InvalidOperationException.
        /// </summary>
        public static object? InvokeOverloadedMethod(object obj, string methodName, params object[] arguments)
        {
            return obj.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | (obj == null ? BindingFlags.Static : BindingFlags.Instance))
                .First(m => m.Name == methodName && m.GetParameters().Length == arguments.Length)
                .Invoke(obj, arguments);
        }

        /// <summary>
        /// typeArgs must match the method's generic arity, or MakeGenericMethod throws.
        /// </summary>
        public static object? InvokeMethod(object obj, string methodName, Type[] typeArgs, params object[] arguments)
        {
            return obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
              .MakeGenericMethod(typeArgs)
              .Invoke(obj, arguments);
        }

        /// <summary>
        /// GetSetMethod(true) accepts a non-public setter. When the property or setter is missing,
        /// nothing happens and no error is raised.
        /// </summary>
        public static void SetPropertyValue(object obj, string propertyName, object? value)
        {
            obj.GetType().GetProperty(
                propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)?
                .GetSetMethod(true)?
                .Invoke(obj, new[] { value });
        }

        /// <summary>
        /// Returns null unless the operation's runtime type is exactly the internal bound method
        /// group type, which is loaded by name from the Roslyn C# assembly. Otherwise it reads that
        /// type's internal Methods property and casts the result.
        /// </summary>
        public static IEnumerable<IMethodSymbol>? GetBoundMethodGroup_Methods(IOperation boundMethodGroup)
        {
            var boundMethodGroupType = Type.GetType("Microsoft.CodeAnalysis.CSharp.BoundMethodGroup, Microsoft.CodeAnalysis.CSharp");
            if(boundMethodGroup.GetType() != boundMethodGroupType)
            {
                return null;
            }
            return boundMethodGroupType.GetProperty("Methods").GetMethod.Invoke(boundMethodGroup, Array.Empty<object>()).CastTo<IEnumerable<IMethodSymbol>>();
        }

        /// <summary>
        /// Keyed by the assembly name argument and the full type name. Multi-match results are
        /// cached even when null, but a miss with no match is not cached, so a type loaded later
        /// can still be found.
        /// </summary>
        static Dictionary<(string assembly, string fullName), Type> internalTypesResultsCache = new Dictionary<(string assembly, string fullName), Type>();

        /// <summary>
        /// Assemblies match when their full name starts with the argument followed by a comma, so
        /// "Foo" matches "Foo, Version=..." but not "Foo.Bar". The query is lazy, so each Count,
        /// First and SingleOrDefault rescans the loaded assemblies.
        /// </summary>
        public static Type? GetInternalType(string assembly, string fullName)
        {
            lock (internalTypesResultsCache)
            {
                if (internalTypesResultsCache.TryGetValue((assembly, fullName), out var result))
                {
                    return result;
                }
                var matchingTypes =
                    AppDomain.CurrentDomain.GetAssemblies()
                        .ToList()
                        .Where(a => a.FullName.StartsWith(assembly + ","))
                        .SelectMany(s => s.GetLoadableTypes())
                        .Where(t => t.FullName == fullName);

                if (matchingTypes.Count() == 1)
                {
                    Type matchingType = matchingTypes.First();
                    internalTypesResultsCache.Add((assembly, fullName), matchingType);
                    return matchingType;
                }
                else if (matchingTypes.Count() == 0)
                {
                    return null;
                }
                else
                {
                    // With several candidates, the one whose assembly full name equals the
                    // argument exactly is kept. The result is null when none does, and
                    // SingleOrDefault throws when more than one does.
                    var desiredType = matchingTypes.SingleOrDefault(s => s.Assembly.FullName == assembly); //Get the exact Type I want!.
                    internalTypesResultsCache.Add((assembly, fullName), desiredType);
                    return desiredType;
                }

            }
        }

        /// <summary>
        /// Only object, void, the primitive numeric types, bool, char, string, decimal, DateTime
        /// and the native integers map to runtime types. For example, System_Int32 gives
        /// typeof(int), while System_Nullable_T, the collection interfaces, None and any unlisted
        /// value give null.
        /// </summary>
        public static Type? GetReflectedType(SpecialType specialType)
        {
            switch (specialType)
            {
                case SpecialType.None: return null;
                case SpecialType.System_Object: return typeof(object);
                case SpecialType.System_Enum: return null;
                case SpecialType.System_MulticastDelegate: return null;
                case SpecialType.System_Delegate: return null;
                case SpecialType.System_ValueType: return null;
                case SpecialType.System_Void: return typeof(void);
                case SpecialType.System_Boolean: return typeof(bool);
                case SpecialType.System_Char: return typeof(char);
                case SpecialType.System_SByte: return typeof(sbyte);
                case SpecialType.System_Byte: return typeof(byte);
                case SpecialType.System_Int16: return typeof(short);
                case SpecialType.System_UInt16: return typeof(ushort);
                case SpecialType.System_Int32: return typeof(int);
                case SpecialType.System_UInt32: return typeof(uint);
                case SpecialType.System_Int64: return typeof(long);
                case SpecialType.System_UInt64: return typeof(ulong);
                case SpecialType.System_Decimal: return typeof(decimal);
                case SpecialType.System_Single: return typeof(float);
                case SpecialType.System_Double: return typeof(double);
                case SpecialType.System_String: return typeof(string);
                case SpecialType.System_IntPtr: return typeof(nint);
                case SpecialType.System_UIntPtr: return typeof(nuint);
                case SpecialType.System_Array: return null;
                case SpecialType.System_Collections_IEnumerable: return null;
                case SpecialType.System_Collections_Generic_IEnumerable_T: return null;
                case SpecialType.System_Collections_Generic_IList_T: return null;
                case SpecialType.System_Collections_Generic_ICollection_T: return null;
                case SpecialType.System_Collections_IEnumerator: return null;
                case SpecialType.System_Collections_Generic_IEnumerator_T: return null;
                case SpecialType.System_Collections_Generic_IReadOnlyList_T: return null;
                case SpecialType.System_Collections_Generic_IReadOnlyCollection_T: return null;
                case SpecialType.System_Nullable_T: return null;
                case SpecialType.System_DateTime: return typeof(System.DateTime);
                case SpecialType.System_Runtime_CompilerServices_IsVolatile: return null;
                case SpecialType.System_IDisposable: return null;
                case SpecialType.System_TypedReference: return null;
                case SpecialType.System_ArgIterator: return null;
                case SpecialType.System_RuntimeArgumentHandle: return null;
                case SpecialType.System_RuntimeFieldHandle: return null;
                case SpecialType.System_RuntimeMethodHandle: return null;
                case SpecialType.System_RuntimeTypeHandle: return null;
                case SpecialType.System_IAsyncResult: return null;
                case SpecialType.System_AsyncCallback: return null;
                case SpecialType.System_Runtime_CompilerServices_RuntimeFeature: return null;
                case SpecialType.System_Runtime_CompilerServices_PreserveBaseOverridesAttribute: return null;
                default: return null;
            }
        }
    }
}
