/*
 * Reflection helpers that read and write non-public fields, properties and events, invoke methods
 * by name, find types in loaded assemblies and map Roslyn special types to runtime types. Lookups
 * include public and non-public members. FlattenHierarchy adds only inherited static members, so
 * private fields declared on base classes are not found by the instance lookups. SetStaticField,
 * SetField and both InvokeMethod overloads use the lookup result directly, so a missing member
 * throws NullReferenceException. The getters and SetPropertyValue instead return null or do
 * nothing.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils
{
    public static class ReflectionHelper
    {
        public static void RemoveEventHandler(object obj, string eventName, Predicate<object> targetObject, string targetMethodName = null)
        {
            // The delegate is read from a non-public instance field named like the event on the
            // object's runtime type. If no such field exists, GetValue is called on null and
            // throws.
            var type = obj.GetType();
            // find event field
            var fieldInfo = type.GetField(eventName, BindingFlags.NonPublic | BindingFlags.Instance);
            // find events info
            var eventInfo = type.GetEvent(eventName);
            // get event delegate
            var fieldValue = fieldInfo.GetValue(obj);
            // No subscribers, so there is nothing to remove.
            if (fieldValue == null) return;
            // The fieldValue must be downcast from System.Object
            var eventHandlers = (fieldValue as MulticastDelegate).GetInvocationList();
            // GetInvocationList returns a separate array, so removing handlers while looping does
            // not disturb the iteration.
            foreach (var target in eventHandlers)
            {
                // check whether the handler's target is the one we are looking for
                if (targetObject(target.Target))
                {
                    // With no method name, every handler whose target passes the predicate is
                    // removed. Static handlers reach the predicate with a null target.
                    if (targetMethodName == null || target.Method.Name == targetMethodName)
                    {
                        // remove the listener
                        eventInfo.RemoveMethod.Invoke(obj, new object[] { target });
                    }
                }
            }
        }

        public static void SetStaticField<TField>(Type classType, string fieldName, TField value)
        {
            classType.GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).SetValue(null, value);
        }

        public static object GetStaticField(Type classType, string fieldName)
        {
            var field = classType.GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            return field?.GetValue(null);
        }

        public static void SetField(object instance, string fieldName, object value)
        {
            instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).SetValue(instance, value);
        }

        public static object GetFieldValue(object obj, string fieldName) => GetFieldValue<object>(obj, fieldName);

        public static T GetFieldValue<T>(object obj, string fieldName) where T : class
        {
            var field = obj.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            return field?.GetValue(obj) as T;
        }

        public static object GetPropertyValue(object obj, string propertyName) => GetPropertyValue<object>(obj, propertyName);

        public static T GetPropertyValue<T>(object obj, string propertyName) where T : class
        {
            var property = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            return property?.GetGetMethod(true)?.Invoke(obj, new object[] { }) as T;
        }

        public static object InvokeMethod(object obj, string methodName, params object[] arguments)
        {
            // When several overloads share the name, GetMethod throws AmbiguousMatchException
            // rather than choosing one by the arguments.
            return obj.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | (obj == null ? BindingFlags.Static : BindingFlags.Instance)).Invoke(obj, arguments);
        }

        public static object InvokeMethod(object obj, string methodName, Type[] typeArgs, params object[] arguments)
        {
            // The number of typeArgs must match the method's generic parameters, or
            // MakeGenericMethod throws.
            return obj.GetType()
                .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
                .MakeGenericMethod(typeArgs)
                .Invoke(obj, arguments);
        }

        public static void SetPropertyValue(object obj, string propertyName, object value)
        {
            var property = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            property?.GetSetMethod(true)?.Invoke(obj, new object[] { value });
        }

        public static IEnumerable<IMethodSymbol> GetBoundMethodGroup_Methods(Microsoft.CodeAnalysis.IOperation boundMethodGroup)
        {
            // Loads an internal Roslyn type by assembly-qualified name. If it cannot be loaded, or
            // the operation is any other type, the method returns null.
            var typeBoundMethodGroup = Type.GetType("Microsoft.CodeAnalysis.CSharp.BoundMethodGroup, Microsoft.CodeAnalysis.CSharp");

            if (boundMethodGroup.GetType() != typeBoundMethodGroup) return null;

            var methodsProperty = typeBoundMethodGroup.GetProperty("Methods");
            var methods = methodsProperty.GetMethod.Invoke(boundMethodGroup, new object[0]);

            return methods.CastTo<IEnumerable<IMethodSymbol>>();
        }

        public static System.Type GetInternalType(string assembly, string fullName)
        {
            // Matching on the name plus a comma accepts "Foo, Version=..." but not "Foo.Bar, ...".
            // SingleOrDefault throws if two loaded assemblies share that name.
            var curAssembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(a => a.FullName.StartsWith(assembly + ","));
            if (curAssembly == null)
                return null;
            // Nested types must be given with '+' in fullName, as reflection reports them.
            return curAssembly.GetTypes().SingleOrDefault(t => t.FullName == fullName);
        }

        /// <summary>
        /// Only object, void, string, DateTime, IntPtr, UIntPtr and the numeric, bool and char
        /// types map to runtime types. Every other special type, including None, the collection
        /// interfaces and Nullable&lt;T&gt;, returns null.
        /// </summary>
        public static Type GetReflectedType(SpecialType specialType)
        {
            switch (specialType)
            {
                case SpecialType.None: break;
                case SpecialType.System_Object: return typeof(object);
                case SpecialType.System_Enum: break;
                case SpecialType.System_MulticastDelegate: break;
                case SpecialType.System_Delegate: break;
                case SpecialType.System_ValueType: break;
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
                case SpecialType.System_IntPtr: return typeof(System.IntPtr);
                case SpecialType.System_UIntPtr: return typeof(System.UIntPtr);
                case SpecialType.System_Array: break;
                case SpecialType.System_Collections_IEnumerable: break;
                case SpecialType.System_Collections_Generic_IEnumerable_T: break;
                case SpecialType.System_Collections_IEnumerator: break;
                case SpecialType.System_Collections_Generic_IEnumerator_T: break;
                case SpecialType.System_Collections_Generic_IList_T: break;
                case SpecialType.System_Collections_Generic_ICollection_T: break;
                case SpecialType.System_Collections_Generic_IReadOnlyList_T: break;
                case SpecialType.System_Collections_Generic_IReadOnlyCollection_T: break;
                case SpecialType.System_Nullable_T: break;
                case SpecialType.System_DateTime: return typeof(DateTime);
                case SpecialType.System_Runtime_CompilerServices_IsVolatile: break;
                case SpecialType.System_IDisposable: break;
                case SpecialType.System_TypedReference: break;
                case SpecialType.System_ArgIterator: break;
                case SpecialType.System_RuntimeArgumentHandle: break;
                case SpecialType.System_RuntimeFieldHandle: break;
                case SpecialType.System_RuntimeMethodHandle: break;
                case SpecialType.System_RuntimeTypeHandle: break;
                case SpecialType.System_IAsyncResult: break;
                case SpecialType.System_AsyncCallback: break;
                default: break;
            }
            return null;
        }
    }
}
