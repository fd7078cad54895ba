/*
 * A Json.NET contract resolver that decides for each property whether it is written, using three
 * type-to-name sets: a blacklist, a whitelist and a conflicting list. CreateProperty checks the
 * declaring type, then its base classes and interfaces breadth-first, and stops serialization at
 * the first type whose rules exclude the property. A property listed as conflicting on its exact
 * declaring type gets a JSON name prefixed with its property type, which keeps clashing names
 * apart. The fluent extensions fill the sets and return the same resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DotVVM.Integration.VisualStudio.EditorCommands.DebugSnapshot
{
    public class IgnorableSerializerContractResolver : DefaultContractResolver
    {
        protected class TypePropertyCollection
        {
            /// <summary>
            /// Maps each type to its property names, compared ordinally.
            /// </summary>
            private readonly Dictionary<Type, HashSet<string>> collection = new Dictionary<Type, HashSet<string>>();

            public void Add(Type type, string propertyName)
            {
                if (!collection.ContainsKey(type))
                {
                    collection[type] = new HashSet<string>(StringComparer.Ordinal);
                }

                collection[type].Add(propertyName);
            }

            public bool Contains(Type t)
            {
                return collection.ContainsKey(t);
            }

            public bool Contains(Type t, string propertyName)
            {
                // The lookup uses GetKey, the text after the last underscore, while Add stores
                // names unchanged. For example, "Ns.Type_Name" is looked up as "Name".
                return collection.ContainsKey(t) && collection[t].Count > 0 && collection[t].Contains(GetKey(propertyName));
            }
        }

        protected TypePropertyCollection Blacklist { get; private set; } = new TypePropertyCollection();
        protected TypePropertyCollection Whitelist { get; private set; } = new TypePropertyCollection();
        protected TypePropertyCollection Conflicting { get; private set; } = new TypePropertyCollection();
        protected Random Random { get; private set; } = new Random();

        public void Ignore(Type type, string propertyName)
        {
            Blacklist.Add(type, propertyName);
        }

        public void AllowOnly(Type type, string propertyName)
        {
            Whitelist.Add(type, propertyName);
        }

        public void AddConflicting(Type type, string propertyName)
        {
            Conflicting.Add(type, propertyName);
        }

        /// <summary>
        /// A property is ignored if it is blacklisted, or if the type has a whitelist that doesn't
        /// contain it. For example, ISymbol whitelists Name, so "Kind" is ignored and "Name" is
        /// kept.
        /// </summary>
        public bool IsIgnored(Type type, string propertyName)
        {
            return IsBlacklisted(type, propertyName) || IsNotWhitelisted(type, propertyName);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            // Breadth-first walk over the declaring type, its base chain and its interfaces.
            // GetInterfaces also returns inherited interfaces, so a type can be checked more than
            // once, which only repeats a lookup.
            var types = new Queue<Type>();

            types.Enqueue(prop.DeclaringType);

            while (types.Count > 0)
            {
                var type = types.Dequeue();

                if (IsIgnored(type, prop.PropertyName))
                {
                    // The property stays in the contract but is never written.
                    prop.ShouldSerialize = instance => false;
                    break;
                }

                if (type.BaseType != null)
                {
                    types.Enqueue(type.BaseType);
                }

                foreach (var i in type.GetInterfaces())
                {
                    types.Enqueue(i);
                }
            }

            // Only the exact declaring type is checked here, not its bases or interfaces.
            if (Conflicting.Contains(prop.DeclaringType, prop.PropertyName))
            {
                // For example, an IFieldSymbol-typed OriginalDefinition becomes
                // "Microsoft.CodeAnalysis.IFieldSymbol_OriginalDefinition".
                prop.PropertyName = prop.PropertyType.FullName + "_" + prop.PropertyName;
            }

            return prop;
        }

        private bool IsBlacklisted(Type type, string propertyName)
        {
            return Blacklist.Contains(type, propertyName);
        }

        private static string GetKey(string propertyName)
        {
            // Split always returns at least one element, so a name without an underscore comes
            // back whole.
            return propertyName.Split('_').LastOrDefault() ?? "<none>";
        }

        private bool IsNotWhitelisted(Type type, string propertyName)
        {
            // A type with no whitelist entries allows every property.
            return Whitelist.Contains(type) && !Whitelist.Contains(type, propertyName);
        }
    }

    /// <summary>
    /// Each helper adds one rule and returns the same resolver, so the calls can be chained.
    /// </summary>
    public static class IgnorableSerializerContractResolverExtensions
    {
        public static IgnorableSerializerContractResolver WithIgnored(this IgnorableSerializerContractResolver resolver, Type t, string propertyName)
        {
            resolver.Ignore(t, propertyName);
            return resolver;
        }

        public static IgnorableSerializerContractResolver WithOnly(this IgnorableSerializerContractResolver resolver, Type t, string propertyName)
        {
            resolver.AllowOnly(t, propertyName);
            return resolver;
        }

        public static IgnorableSerializerContractResolver WithConflicting(this IgnorableSerializerContractResolver resolver, Type t, string propertyName)
        {
            resolver.AddConflicting(t, propertyName);
            return resolver;
        }
    }
}
