// Stand-in for the properties of a project's automation object (EnvDTE Project.Properties) in Visual Studio's project
// system: the few a C# project offers that the package reads (FullPath, TargetFrameworkMoniker, DefaultNamespace),
// by name. Members the package does not call throw NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>
    /// HostDteProject.Properties builds a fresh set on every read, from the hierarchy's answers at
    /// that moment. A Value set on one set is therefore not seen through the next read.
    /// </summary>
    public sealed class HostProjectProperties : EnvDTE.Properties
    {
        /// <summary>
        /// Fixed order FullPath, TargetFrameworkMoniker, DefaultNamespace; both Item with an
        /// integer and the enumerator follow it.
        /// </summary>
        private readonly List<HostProjectProperty> properties;

        public HostProjectProperties(HostProjectHierarchy hierarchy)
        {
            // Reads the target framework through IVsHierarchy.GetProperty on the root item. The
            // return code is not checked, so a failed call leaves the value null.
            // HostProjectHierarchy answers .NETFramework,Version=v4.8 for every project.
            hierarchy.GetProperty(Microsoft.VisualStudio.VSConstants.VSITEMID_ROOT, (int)Microsoft.VisualStudio.Shell.Interop.__VSHPROPID4.VSHPROPID_TargetFrameworkMoniker, out var targetFramework);
            // FullPath is the project folder with its trailing separator, and DefaultNamespace is
            // the project file name without its extension. For C:\src\Web\Web.csproj they are
            // C:\src\Web\ and Web.
            properties = new List<HostProjectProperty>
            {
                new HostProjectProperty(this, "FullPath", hierarchy.ProjectDirectory),
                new HostProjectProperty(this, "TargetFrameworkMoniker", targetFramework),
                new HostProjectProperty(this, "DefaultNamespace", hierarchy.Name),
            };
        }

        public int Count => properties.Count;
        /// <summary>
        /// Parent, DTE and Application answer null rather than throwing.
        /// </summary>
        public object Parent => null;
        public EnvDTE.DTE DTE => null;
        public object Application => null;

        /// <summary>
        /// An int is read 1-based, so Item(1) is FullPath and Item(4) throws
        /// ArgumentOutOfRangeException. Any other index is cast to string and must match a name
        /// exactly, case included. An unknown name or null throws ArgumentException, and a
        /// non-string such as a long throws InvalidCastException.
        /// </summary>
        public EnvDTE.Property Item(object index)
            => index is int i ? properties[i - 1] : properties.FirstOrDefault(p => p.Name == (string)index) ?? throw new ArgumentException("No property " + index);

        public IEnumerator GetEnumerator() => properties.GetEnumerator();
    }

    public sealed class HostProjectProperty : EnvDTE.Property
    {
        public HostProjectProperty(EnvDTE.Properties parent, string name, object value)
        {
            Parent = parent;
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; set; }
        public EnvDTE.Properties Parent { get; }
        public EnvDTE.Properties Collection => Parent;
        /// <summary>
        /// No property here is indexed, and the indexed accessors throw.
        /// </summary>
        public short NumIndices => 0;
        public object Application => null;
        public EnvDTE.DTE DTE => null;
        /// <summary>
        /// Object, let_Value and the Value setter all change the one stored value.
        /// </summary>
        public object Object { get => Value; set => Value = value; }

        public void let_Value(object lppvReturn) => Value = lppvReturn;
        public object get_IndexedValue(object Index1, object Index2, object Index3, object Index4) => throw new NotSupportedException();
        public void set_IndexedValue(object Index1, object Index2, object Index3, object Index4, object Val) => throw new NotSupportedException();
    }
}
