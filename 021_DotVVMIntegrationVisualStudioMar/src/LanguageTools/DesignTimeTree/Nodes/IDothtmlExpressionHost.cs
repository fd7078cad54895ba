using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
	/// <summary>
	/// A binding expression in markup, with its resolved symbols, errors and ranges.
	/// </summary>
	public interface IDothtmlExpressionHost
	{

		/// <summary>
		/// Symbol the whole expression resolves to.
		/// </summary>
		ISymbol ResultSymbol { get; }

		List<BindingError> Errors { get; }

		// true if there is at least one error
		bool HasError { get; }

		// range occupied by binding (e.g., "{binding ...}")
		ITextRange ContainerRange { get; }

		// range occupied by expression inside binding (e.g., everything between "{binding" and "}")
		ITextRange ExpressionRange { get; }

		/// <summary>
		/// Identifiers inside the expression with what they resolved to.
		/// </summary>
		IReadOnlyList<ResolvedExpressionNode> ResolvedIdentifiers { get; }

		/// <summary>
		/// Cursor positions refer to the markup text.
		/// </summary>
		ResolvedExpressionNode GetCursorNode(int cursorPosition);

		/// <summary>
		/// Needs the host compilation to resolve completion candidates.
		/// </summary>
		CompletionTarget GetCompletionTarget(Compilation hostCompilation, int cursorPosition);

		QuickInfoTarget GetQuickInfoTarget(int cursorPosition);

		/// <summary>
		/// The error covers start to start plus the length.
		/// </summary>
		void AddError(string message, int start, int lenght);

		/// <summary>
		/// The error covers the span of the given node.
		/// </summary>
		void AddError(string message, BindingParserNode node);
	}
}
