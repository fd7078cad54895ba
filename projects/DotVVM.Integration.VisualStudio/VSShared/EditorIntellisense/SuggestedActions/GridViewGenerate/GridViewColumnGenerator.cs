/*
 * Turns one view model property into a GridView column element for the column generation action.
 */
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.GridViewGenerate
{
    [Export(typeof(IGridViewColumnGenerator))]
    public class GridViewColumnGenerator : IGridViewColumnGenerator
    {
        // Currently, there's no logic to decide which control to generate based on the type of property.
        public string GenerateColumn(IPropertySymbol property)
        {
            // Doubled braces emit one literal brace, so a property named Name yields
            // `<dot:GridViewTextColumn ValueBinding="{value: Name}" />`. This public form has no
            // Header attribute.
            return $"<dot:GridViewTextColumn ValueBinding=\"{{value: {property.Name}}}\" />";
        }

        private string GenerateTextColumn(IPropertySymbol property)
        {
            return $"<dot:GridViewTextColumn ValueBinding=\"{{value: {property.Name}}}\" Header=\"{property.Name}\" />";
        }

        private string GenerateCheckboxColumn(IPropertySymbol property)
        {
            return $"<dot:GridViewCheckboxColumn ValueBinding=\"{{value: {property.Name}}}\" Header=\"{property.Name}\" />";
        }
    }
}
