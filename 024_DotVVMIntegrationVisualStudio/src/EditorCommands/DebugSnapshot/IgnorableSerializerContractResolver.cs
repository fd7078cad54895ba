/*
 * Newtonsoft.Json contract resolver that hides or renames properties according to lists filled in
 * per type before serialization. As Newtonsoft builds a type's contract, CreateProperty checks
 * each member against the lists. Ignore rules are looked up on the declaring type and all of its
 * ancestors, while renames match the exact declaring type only. The extension methods let callers
 * chain registrations while building the resolver.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DotVVM.Integration.VisualStudio.EditorCommands.DebugSnapshot
{
    public class IgnorableSerializerContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Blacklist holds properties that are never written, Whitelist marks types that may write
        /// only the properties listed for them, and Conflicting holds properties that are renamed
        /// on output.
        /// </summary>
        protected TypePropertyCollection Blacklist { get; private set; } = new TypePropertyCollection();
        protected TypePropertyCollection Whitelist { get; private set; } = new TypePropertyCollection();
        protected TypePropertyCollection Conflicting { get; private set; } = new TypePropertyCollection();
        protected Random Random { get; private set; } = new Random();

        /// <summary>
        /// Maps a type to the property names registered for it; a type appears only after at least
        /// one name has been added for it.
        /// </summary>
        protected class TypePropertyCollection
        {
            readonly Dictionary<Type, HashSet<string>> collection = new Dictionary<Type, HashSet<string>>();

            public void Add(Type type, string propertyName)
            {
                if (!collection.ContainsKey(type))
                {
                    collection[type] = new HashSet<string>();
                }
                collection[type].Add(propertyName);
            }

            public bool Contains(Type t)
            {
                return collection.ContainsKey(t);
            }

            /// <summary>
            /// Matches the part of the name after its last underscore, so a renamed property such
            /// as System.Object_Foo still matches an entry for Foo.
            /// </summary>
            public bool Contains(Type t, string propertyName)
            {
                return collection.ContainsKey(t) && collection[t].Count > 0 && collection[t].Contains(GetKey(propertyName));
            }
        }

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

        public bool IsIgnored(Type type, string propertyName)
        {
            // A property is hidden if it is blacklisted on the type, or if the type has a
            // whitelist that does not list it.
            return IsBlacklisted(type, propertyName) || IsNotWhitelisted(type, propertyName);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            // Walks breadth-first from the declaring type through its base classes and interfaces,
            // so an entry on an interface such as ISymbol hides the property on every implementing
            // class. The first match stops the walk.
            Queue<Type> types = new Queue<Type>();
            types.Enqueue(property.DeclaringType);

            while (types.Count > 0)
            {
                var type = types.Dequeue();

                if (IsIgnored(type, property.PropertyName))
                {
                    property.ShouldSerialize = instance => { return false; };
                    break;
                }

                if (type.BaseType != null)
                    types.Enqueue(type.BaseType);
                foreach (var interf in type.GetInterfaces())
                    types.Enqueue(interf);
            }

            // The rename checks only the exact declaring type and runs after the ignore walk,
            // which therefore matched on the original name. For example, OriginalDefinition of
            // type Foo.Bar would become Foo.Bar_OriginalDefinition.
            if (Conflicting.Contains(property.DeclaringType, property.PropertyName))
                property.PropertyName = property.PropertyType.FullName + "_" + property.PropertyName;

            return property;
        }

        private bool IsBlacklisted(Type type, string propertyName)
        {
            return Blacklist.Contains(type, propertyName);
        }

        private static string GetKey(string propertyName)
        {
            return propertyName.Split('_').LastOrDefault() ?? "<none>";
        }

        private bool IsNotWhitelisted(Type type, string propertyName)
        {
            // A type with no whitelist entries allows every property.
            return Whitelist.Contains(type) && !Whitelist.Contains(type, propertyName);
        }
    }

    /// <summary>
    /// Each wrapper returns the same resolver so that registrations can be chained.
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
