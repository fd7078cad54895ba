/*
 * Implements the suggested action that fills a GridView with columns. CanApplyAsync first checks
 * that the caret is inside the element's start tag, then looks up the design-time control and
 * requires a control type named GridView with DataSource set. InvokeAsync looks up the control
 * again and follows the DataSource binding to its result type and the first generic argument. It
 * collects that type's bindable properties, builds a Columns block with one generated column per
 * property whose name does not end in "Id", and inserts the block into the buffer. It then runs
 * Format Document on the view.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Utils;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.GridViewGenerate
{
    // For now, this service is designed to work only with the GridView control.
    [Export]
    internal class GridViewGenerateColumnsService
    {
        private readonly IDothtmlCompletionContextProvider contextProvider;
        private readonly IGridViewColumnGenerator columnGenerator;
        private readonly IVsEditorAdaptersFactoryService adapterService;

        [ImportingConstructor]
        public GridViewGenerateColumnsService(IDothtmlCompletionContextProvider contextProvider, IGridViewColumnGenerator columnGenerator, IVsEditorAdaptersFactoryService adapterService)
        {
            this.contextProvider = contextProvider;
            this.columnGenerator = columnGenerator;
            this.adapterService = adapterService;
        }

        /// <summary>
        /// The caret test is synchronous and runs first, so the design-time tree is only queried
        /// when the caret is inside the start tag.
        /// </summary>
        public async Task<bool> CanApplyAsync(ITextBuffer textBuffer, int caretPosition, ElementNode element)
        {
            var result = EnsurePositionWithingStartTag(caretPosition, element);

            if (result) result = await EnsureElementIsGridViewAndHasDataSourceAsync(textBuffer, element);

            return result;
        }

        public async Task InvokeAsync(ITextView textView, ITextBuffer buffer, ElementNode element, CancellationToken cancellationToken)
        {
            var context = await contextProvider.GetContextAsync(buffer);
            var control = await FindControlAsync(element, context);

            // Each pattern must match for anything to be inserted: a design-time control, a
            // DataSource binding, and an item type. GetBindableProperties returns a LINQ query,
            // which is never null, so a type with no bindable properties still inserts an empty
            // Columns block.
            if (control?.As<DesignTimeControl>() is { } controlWithProperties &&
                FindDataSourceProperty(controlWithProperties) is { } dataSourceProperty &&
                FindBindingOfProperty(controlWithProperties, dataSourceProperty) is { } dataSourceBinding &&
                GetCollectionItemType(dataSourceBinding) is { } itemType &&
                GetBindableProperties(itemType) is { } property)
            {
                // Columns are indented relative to the column of the control's first token; 0 is
                // used when the node or its tokens are absent.
                var lastLineIndentation = controlWithProperties.DothtmlNode?.Tokens.FirstOrDefault()?.ColumnNumber ?? 0;

                // With a base of 4, `<Columns>` and `</Columns>` get 8 spaces and each column gets
                // 12. The formatter then reindents them.
                var columnsToAppend = GenerateColumns(property, lastLineIndentation);
                AppendToMarkup(buffer, element, columnsToAppend);
                RunFormatCommand(textView);
            }
        }

        private async Task<DesignTimeContentNode> FindControlAsync(ElementNode element, DothtmlFileContext context)
        {
            // Awaiting a null task throws, so an absent design-time tree yields no control.
            var tree = context.DesignTimeTree;
            if (tree == null) return null;
            var root = await tree.GetRootAsync();
            // One past the '<': the tree counts an element with an end tag from after its start.
            var control = root?.FindControl(element.Start + 1);
            return control;
        }

        /// <summary>
        /// First throws when the metadata has no property named DataSource. CanApplyAsync calls
        /// this only after matching the GridView type name.
        /// </summary>
        private IPropertyDescriptor FindDataSourceProperty(DesignTimeContentNode control)
        {
            return control.Metadata.AllProperties.First(p => p.Name == "DataSource");
        }

        private DesignTimeBinding FindBindingOfProperty(DesignTimeControl control, IPropertyDescriptor dataSourceProperty)
        {
            // The returned bool is ignored. An unset property or a setter that is not a binding
            // both yield a null binding, and InvokeAsync then stops.
            control.TryGetProperty(dataSourceProperty, out var setter);

            var binding = (setter as DesignTimePropertyBinding)?.Binding;
            return binding;
        }

        // For now, we're only handling collections which are defined using generics
        // meaning IEnumerable<T>, List<T>, EnumerableSegment<T> and others.
        private static ITypeSymbol GetCollectionItemType(DesignTimeBinding dataSourceBinding)
        {
            // The item type is taken as the first type that UnwrapGenerics yields for the
            // binding's result type. When none is yielded, null stops InvokeAsync.
            var collectionType = dataSourceBinding.ResultType.Symbol.UnwrapGenerics().FirstOrDefault();
            return collectionType;
        }

        private static IEnumerable<IPropertySymbol> GetBindableProperties(ITypeSymbol resultTypeSymbol)
        {
            // Roslyn GetMembers returns only members declared on this type, so properties
            // inherited from a base class get no column.
            var properties = resultTypeSymbol.GetMembers().OfType<IPropertySymbol>().Where(p => p.IsBindable());
            return properties;
        }

        private void AddIndentation(StringBuilder stringBuilder, int whites)
        {
            for (var i = 0; i < whites; i++)
            {
                stringBuilder.Append(' ');
            }
        }

        /// <summary>
        /// The block uses "\n" line breaks whatever the buffer's line endings. For example, with
        /// base 0 and properties Name and CustomerId it yields "\n    &lt;Columns&gt;\n
        /// &lt;dot:GridViewTextColumn ... /&gt;\n    &lt;/Columns&gt;\n"; CustomerId is skipped.
        /// </summary>
        private string GenerateColumns(IEnumerable<IPropertySymbol> propertySymbols, int baseIndentation)
        {
            var columnsIndentation = baseIndentation + 4;
            var columnIndentation = columnsIndentation + 4;
            
            // Construct the <Columns></Columns> structure first.
            // Also make sure to add newlines before and after.
            var stringBuilder = new StringBuilder("\n");

            AddIndentation(stringBuilder, columnsIndentation);
            stringBuilder.Append("<Columns>");
            
            foreach (var property in propertySymbols)
            {
                if (!ShouldAddColumn(property)) continue;

                stringBuilder.Append("\n");
                AddIndentation(stringBuilder, columnIndentation);
                var generatedColumn = columnGenerator.GenerateColumn(property);
                stringBuilder.Append(generatedColumn);
            }
            
            stringBuilder.Append("\n");
            AddIndentation(stringBuilder, columnsIndentation);
            stringBuilder.Append("</Columns>\n");
            
            return stringBuilder.ToString();
        }

        private void AppendToMarkup(ITextBuffer buffer, ElementNode element, string output)
        {
            // Use textBuffer as a document, to have the ability to redo/undo operations.
            buffer.Insert(element.InnerRange.Start, output);
        }

        private void RunFormatCommand(ITextView textView)
        {
            // Format Document on the view, as the user runs it: the HTML formatter indents the new
            // columns and the end tag, then the package's own format fixes the casing.
            var commandGroup = VSConstants.VSStd2K;
            ((IOleCommandTarget)adapterService.GetViewAdapter(textView)).Exec(ref commandGroup, (uint)VSConstants.VSStd2KCmdID.FORMATDOCUMENT, 0, IntPtr.Zero, IntPtr.Zero);
        }

        private bool ShouldAddColumn(IPropertySymbol property)
        {
            // In most cases columns containing Ids don't in fact contain useful information to the users.
            // So instead of them, we'll just ignore it and let the users generate it if they really want to.
            return !property.Name.EndsWith("Id", StringComparison.InvariantCultureIgnoreCase);
        }

        private bool EnsurePositionWithingStartTag(int caretPosition, ElementNode element)
        {
            // The caret must fall inside the start tag's inner range; a caret in the element's
            // content or end tag does not offer the action.
            return element.StartTag.InnerRange.Contains(caretPosition);
        }

        /// <summary>
        /// This check accepts any setter for DataSource, so a GridView whose DataSource is a plain
        /// value passes here, but InvokeAsync then finds no binding and inserts nothing.
        /// </summary>
        private async Task<bool> EnsureElementIsGridViewAndHasDataSourceAsync(ITextBuffer textBuffer, ElementNode element)
        {
            var context = await contextProvider.GetContextAsync(textBuffer);
            var control = await FindControlAsync(element, context);

            // The type is matched by its simple name only. A missing control, metadata or type
            // also fails through the null-conditional chain.
            if (control?.Metadata?.Type?.Name != "GridView") return false;

            var dataSourceProperty = FindDataSourceProperty(control);
            if (control is DesignTimeControl controlWithProperties)
            {
                if (controlWithProperties.TryGetProperty(dataSourceProperty, out var setter) == false)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }
        
    }
}
