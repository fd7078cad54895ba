using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.GridViewGenerate
{
    /// <summary>
    /// Generates columns in GridViews when invoking 
    /// </summary>
    public interface IGridViewColumnGenerator
    {
        /// <summary>
        /// Returns one column's text for a single property symbol.
        /// </summary>
        string GenerateColumn(IPropertySymbol property);
    }
}
