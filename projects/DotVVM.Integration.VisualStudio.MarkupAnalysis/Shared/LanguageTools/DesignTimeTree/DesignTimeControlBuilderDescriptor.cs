/*
 * Captures a page or control's data context type, control type, file name, optional master page
 * and directive list once, in the constructor; every property is get-only, so the descriptor
 * cannot change afterwards.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ViewCompiler;
using System.Collections.Immutable;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// Holds the page or control metadata that is read while editing. MasterPage is stored as the
    /// abstract interface, so it can be null.
    /// </summary>
    public class DesignTimeControlBuilderDescriptor : IAbstractControlBuilderDescriptor
    {
        /// <summary>
        /// The parameters after fileName are optional, so a caller describing a file without a
        /// master page or directives can pass only the first three.
        /// </summary>
        public DesignTimeControlBuilderDescriptor(
            ITypeDescriptor dataContextType,
            ITypeDescriptor controlType,
            string fileName,
            ControlBuilderDescriptor masterPage = null,
            ImmutableArray<(string name, string value)>? directives = null)
        {
            this.DataContextType = dataContextType;
            this.ControlType = controlType;
            this.FileName = fileName;
            this.MasterPage = masterPage;
            // A null directives argument becomes an empty array rather than a default
            // ImmutableArray, which would throw when enumerated.
            this.Directives = directives ?? ImmutableArray<(string name, string value)>.Empty;
        }

        public ITypeDescriptor DataContextType { get; }

        public ITypeDescriptor ControlType { get; }

        public string FileName { get; }

        public IAbstractControlBuilderDescriptor? MasterPage { get; }

        public ImmutableArray<(string name, string value)> Directives { get; }
    }
}
