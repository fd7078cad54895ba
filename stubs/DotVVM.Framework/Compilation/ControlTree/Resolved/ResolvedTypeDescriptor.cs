// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DotVVM.Framework.Compilation.ControlTree.Resolved
{
    /// <summary>
    /// Type descriptor over a runtime Type. Names use the C# form (Ns.Outer.Inner&lt;T&gt;), the same form the
    /// design-time descriptors print, so the two kinds compare by FullName.
    /// </summary>
    public sealed class ResolvedTypeDescriptor : ITypeDescriptor
    {
        public Type Type { get; }

        public ResolvedTypeDescriptor(Type type)
        {
            Type = type ?? throw new ArgumentNullException(nameof(type));
        }

        public static ResolvedTypeDescriptor Create(Type type) => type == null ? null : new ResolvedTypeDescriptor(type);

        /// <summary>
        /// Maps a descriptor to the runtime type of the same full name: this assembly first, then every loaded
        /// assembly. Null when no such type is loaded.
        /// </summary>
        public static Type ToSystemType(ITypeDescriptor typeDescriptor)
        {
            if (typeDescriptor == null) return null;
            if (typeDescriptor is ResolvedTypeDescriptor resolved) return resolved.Type;
            var fullName = typeDescriptor.FullName;
            if (string.IsNullOrEmpty(fullName) || fullName.Contains("<")) return null;

            var assemblies = new[] { typeof(ResolvedTypeDescriptor).Assembly, typeof(object).Assembly }
                .Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct();
            foreach (var assembly in assemblies)
            {
                // nested types: "Ns.Outer.Inner" is "Ns.Outer+Inner" in reflection, so try the dots from the right
                var name = fullName;
                while (true)
                {
                    var type = assembly.GetType(name, false);
                    if (type != null) return type;
                    var dot = name.LastIndexOf('.');
                    if (dot < 0) break;
                    name = name.Substring(0, dot) + "+" + name.Substring(dot + 1);
                }
            }
            return null;
        }

        public string Name => Type.Name;
        public string Namespace => Type.Namespace;
        public string Assembly => Type.Assembly.GetName().Name;
        /// <summary>
        /// This stub gives FullName in C# form, with nested types joined by dots and generic
        /// arguments in angle brackets. DotVVM's ResolvedTypeDescriptor returns reflection's
        /// Type.FullName here and keeps the C# form for CSharpFullName.
        /// </summary>
        public string FullName => GetCSharpName(Type, true);
        public string CSharpName => GetCSharpName(Type, false);
        public string CSharpFullName => FullName;
        public bool IsGenericTypeDefinition => Type.IsGenericTypeDefinition;

        static string GetCSharpName(Type type, bool full)
        {
            if (type.IsArray) return GetCSharpName(type.GetElementType(), full) + "[]";
            if (type.IsGenericParameter) return type.Name;
            var name = type.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            var ownArgs = type.GetGenericArguments().Skip(type.DeclaringType?.GetGenericArguments().Length ?? 0).ToArray();
            if (ownArgs.Length > 0) name += "<" + string.Join(", ", ownArgs.Select(a => GetCSharpName(a, full))) + ">";
            if (!full) return name;
            if (type.DeclaringType != null) return GetCSharpName(type.DeclaringType, true) + "." + name;
            return string.IsNullOrEmpty(type.Namespace) ? name : type.Namespace + "." + name;
        }

        public bool IsAssignableTo(ITypeDescriptor typeDescriptor)
        {
            var other = ToSystemType(typeDescriptor);
            if (other != null) return other.IsAssignableFrom(Type);
            var name = typeDescriptor.FullName;
            for (var t = Type; t != null; t = t.BaseType)
                if (GetCSharpName(t, true) == name) return true;
            return Type.GetInterfaces().Any(i => GetCSharpName(i, true) == name);
        }

        public bool IsAssignableFrom(ITypeDescriptor typeDescriptor) => typeDescriptor.IsAssignableTo(this);

        public ControlMarkupOptionsAttribute GetControlMarkupOptionsAttribute()
            => Type.GetCustomAttribute<ControlMarkupOptionsAttribute>(true) ?? new ControlMarkupOptionsAttribute { AllowContent = true };

        public bool IsEqualTo(ITypeDescriptor other) => other != null && FullName == other.FullName;

        public ITypeDescriptor TryGetArrayElementOrIEnumerableType()
        {
            if (Type.IsArray) return new ResolvedTypeDescriptor(Type.GetElementType());
            var enumerable = new[] { Type }.Concat(Type.GetInterfaces())
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? null : new ResolvedTypeDescriptor(enumerable.GetGenericArguments()[0]);
        }

        public ITypeDescriptor TryGetPropertyType(string propertyName)
        {
            var property = Type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            return property == null ? null : new ResolvedTypeDescriptor(property.PropertyType);
        }

        public ITypeDescriptor MakeGenericType(params ITypeDescriptor[] typeArguments)
            => new ResolvedTypeDescriptor(Type.MakeGenericType(typeArguments.Select(ToSystemType).ToArray()));

        public IEnumerable<ITypeDescriptor> FindGenericImplementations(ITypeDescriptor genericType)
        {
            var definition = ToSystemType(genericType);
            var candidates = new List<Type>();
            for (var t = Type; t != null; t = t.BaseType) candidates.Add(t);
            candidates.AddRange(Type.GetInterfaces());
            return candidates.Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == definition)
                .Select(t => (ITypeDescriptor)new ResolvedTypeDescriptor(t));
        }

        public ITypeDescriptor[] GetGenericArguments()
            => Type.GetGenericArguments().Select(t => (ITypeDescriptor)new ResolvedTypeDescriptor(t)).ToArray();

        public override string ToString() => FullName;
        public override bool Equals(object obj) => obj is ResolvedTypeDescriptor r && r.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();
    }
}
