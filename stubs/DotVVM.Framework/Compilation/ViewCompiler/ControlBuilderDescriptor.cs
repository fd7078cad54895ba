// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.Collections.Immutable;
using DotVVM.Framework.Compilation.ControlTree;

namespace DotVVM.Framework.Compilation.ViewCompiler
{
    /// <summary>Describes a compiled page or control: its data context, control class, file, master page and directives.</summary>
    public class ControlBuilderDescriptor : IAbstractControlBuilderDescriptor
    {
        public ControlBuilderDescriptor(ITypeDescriptor dataContextType, ITypeDescriptor controlType, string fileName, IAbstractControlBuilderDescriptor masterPage, ImmutableArray<(string name, string value)> directives)
        {
            DataContextType = dataContextType;
            ControlType = controlType;
            FileName = fileName;
            MasterPage = masterPage;
            Directives = directives;
        }

        public ITypeDescriptor DataContextType { get; }
        public ITypeDescriptor ControlType { get; }
        public string FileName { get; }
        public IAbstractControlBuilderDescriptor MasterPage { get; }
        public ImmutableArray<(string name, string value)> Directives { get; }
    }
}
