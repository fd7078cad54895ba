/*
 * Gives out extractors, each bound to a root data-context stack and a type finder. GetProperties
 * goes through the resolved identifiers in a design-time binding that refer to binding local
 * parameters, and builds one ExtractedPropertyInfo for each reference that must become a property
 * of the new control. Members reached through _control are always extracted. References through
 * _parent, _parentN and _root are extracted only when they step back past the root stack. Each
 * entry carries an invented name, a type symbol (the Command type for command bindings), the
 * absolute markup range to replace, and the binding text that passes the value in from the
 * original place.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Dto;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
  /// <summary>
  /// Exported through MEF so importers of IDotvvmPropertyExtractorProvider get this type, and every
  /// GetExtractor call creates a new extractor.
  /// </summary>
  [Export(typeof(IDotvvmPropertyExtractorProvider))]
  public class DotvvmPropertyExtractorProvider : IDotvvmPropertyExtractorProvider
  {
    public DotvvmPropertyExtractor GetExtractor(DesignTimeDataContextStack rootDataContextStack, CompilationTypeFinder compilationTypeFinder)
    {
      return new DotvvmPropertyExtractor(rootDataContextStack, compilationTypeFinder);
    }
  }

  public class DotvvmPropertyExtractor
  {
    private readonly DesignTimeDataContextStack rootDataContextStack;
    private readonly CompilationTypeFinder compilationTypeFinder;

    public DotvvmPropertyExtractor(DesignTimeDataContextStack rootDataContextStack, CompilationTypeFinder compilationTypeFinder)
    {
      this.rootDataContextStack = rootDataContextStack;
      this.compilationTypeFinder = compilationTypeFinder;
    }

    public List<ExtractedPropertyInfo> GetProperties(DesignTimeBinding binding)
    {
      var extractedProperties = new List<ExtractedPropertyInfo>();

      // Only identifiers that name a local parameter, or member accesses whose left side names
      // one, are processed; all others produce nothing.
      foreach (var resolvedExpression in binding.ResolvedIdentifiers.Where(i => HasScopeParameter(binding, i)))
      {
        string name = GetIdentifierName(resolvedExpression);

        // Covers a Roslyn member access on _control, such as _control.Text. The range covers just
        // this node, and the outer binding becomes "_control." plus the identifier name.
        if (RoslynContextMemberNameOrDefault(resolvedExpression) == "_control")
        {

          extractedProperties.Add(new ExtractedPropertyInfo
          {
            Name = InventPropertyName(binding, resolvedExpression),
            Type = GetPropertyType(resolvedExpression, binding.IsCommand()),
            OriginalRange = GetAbsoluteRange(binding, resolvedExpression),
            OriginalMarkupExpression = CreateOriginalBinding(binding, "_control." + GetIdentifierName(resolvedExpression)),
          });
        }

        // Here the identifier itself is _control, so the property comes from the member accessed
        // after it, and the range runs from the start of _control to the end of that member.
        if (name == "_control")
        {
          var accessExpression = binding.GetAccessedMemberIdentifier(resolvedExpression);
          var range = TextRange.FromBounds(
            GetAbsoluteRange(binding, resolvedExpression).StartPosition,
            GetAbsoluteRange(binding, accessExpression).EndPosition);

          extractedProperties.Add(new ExtractedPropertyInfo
          {
            Name = InventPropertyName(binding, accessExpression),
            Type = GetPropertyType(accessExpression, binding.IsCommand()),
            OriginalRange = range,
            OriginalMarkupExpression = CreateOriginalBinding(binding, name + "." + GetIdentifierName(accessExpression)),
          });
        }
        if (name == "_parent")
        {
          this.AugmentExportedPropertiesForScopeStepBackParameter(extractedProperties, binding, resolvedExpression, 1);
        }
        // For names such as _parent3, the text after the seven characters of "_parent" is the step
        // count. If it is not a number, TryParse leaves the count at 0.
        if (name.StartsWith("_parent") && name.Length > 7)
        {
          int.TryParse(name.Substring(7), out var nestLevel);
          this.AugmentExportedPropertiesForScopeStepBackParameter(extractedProperties, binding, resolvedExpression, nestLevel);
        }
        if (name == "_root")
        {
          // _root steps back through every level but the first; for example, a stack of 3 contexts
          // gives a step count of 2.
          var rootNestLevel = binding.GetDataContext().Count() - 1;
          this.AugmentExportedPropertiesForScopeStepBackParameter(extractedProperties, binding, resolvedExpression, rootNestLevel);
        }
      }

      return extractedProperties;
    }

    /// <summary>
    /// For a command binding, "_control.Save" becomes "command: _control.Save()"; a value binding
    /// gives "value: _control.Save". Passing allowCommand false always forces the value form.
    /// </summary>
    private static string CreateOriginalBinding(DesignTimeBinding binding, string expression, bool allowCommand = true)
    {
      var isCommand = binding.IsCommand() && allowCommand;
      var commandOrValue = isCommand ? "command" : "value";
      var closing = isCommand ? "()" : "";
      return commandOrValue + ": " + expression + closing;
    }

    private static bool HasScopeParameter(DesignTimeBinding binding, ResolvedExpressionNode i)
    {
      var localParameterNames = binding.BindingLocalParameters.Select(p => p.Name);
      if (localParameterNames.Contains(i.BindingParserNode.As<IdentifierNameBindingParserNode>()?.Name ?? "", StringComparer.Ordinal))
      {
        return true;
      }
      if (localParameterNames.Contains(RoslynContextMemberNameOrDefault(i) ?? "", StringComparer.Ordinal))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns the left identifier's text when the Roslyn node is a member access like a.B, and
    /// null for any other node shape.
    /// </summary>
    private static string RoslynContextMemberNameOrDefault(ResolvedExpressionNode i)
    {
      var memberAccessNode = i.RoslynSyntaxNode.As<Microsoft.CodeAnalysis.CSharp.Syntax.MemberAccessExpressionSyntax>();
      if (memberAccessNode is null)
      {
        return null;
      }
      var identifierNode = memberAccessNode.Expression.As<Microsoft.CodeAnalysis.CSharp.Syntax.IdentifierNameSyntax>();
      if (identifierNode is null)
      {
        return null;
      }

      return identifierNode.Identifier.Text;
    }

    private void AugmentExportedPropertiesForScopeStepBackParameter(
      List<ExtractedPropertyInfo> extractedProperties,
      DesignTimeBinding binding,
      ResolvedExpressionNode resolvedExpression,
      int contextStepBackCount)
    {
      // The difference between the binding's stack depth and the root depth is the number of
      // context levels inside the extracted region. Only steps that reach beyond those levels
      // become properties. Example: source depth 4 and root depth 2 give rootStepBackCount 2. A
      // _parent3 reference then gives 3 - 2 = 1, so the outer binding uses "_parent", while a step
      // count of 2 adds nothing.
      var souceDataContextStackLength = binding.GetDataContext().Count();
      var rootDataContextStackLength = this.rootDataContextStack.CastTo<DesignTimeDataContextStack>().Count();
      int rootStepBackCount = souceDataContextStackLength - rootDataContextStackLength;

      var name = GetIdentifierName(resolvedExpression);

      if (rootStepBackCount < contextStepBackCount)
      {
        var expressionStepBackCount = contextStepBackCount - rootStepBackCount;
        var parentString = expressionStepBackCount switch
        {
          0 => "_this",
          1 => "_parent",
          _ => $"_parent{expressionStepBackCount}",
        };
        extractedProperties.Add(new ExtractedPropertyInfo
        {
          Name = InventPropertyName(binding, resolvedExpression),
          Type = GetPropertyType(resolvedExpression, false),
          OriginalRange = GetAbsoluteRange(binding, resolvedExpression),
          OriginalMarkupExpression = CreateOriginalBinding(binding, parentString, allowCommand: false),
        });
      }
    }

    private static TextRange GetAbsoluteRange(DesignTimeBinding binding, ResolvedExpressionNode resolvedExpression)
    {
      // Parser node positions are relative to the binding expression, so shifting them by the
      // expression's start gives positions in the document.
      return resolvedExpression.BindingParserNode.Offset(binding.ExpressionRange.StartPosition);
    }

    private static string GetIdentifierName(ResolvedExpressionNode resolvedExpression)
    {
      // When the parser node is not a plain identifier, a markup-comment placeholder is returned
      // in place of a name.
      return resolvedExpression.BindingParserNode.As<IdentifierNameBindingParserNode>()?.Name ?? "<%-- Todo: change me --%>";
    }

    /// <summary>
    /// Example: "_parent" becomes the resolved symbol's name when there is one, and otherwise
    /// "Parent". Names without a leading underscore, and a bare "_", are returned unchanged.
    /// </summary>
    public string InventPropertyName(DesignTimeBinding binding, ResolvedExpressionNode identifier)
    {
      string name = GetIdentifierName(identifier);

      if (name.StartsWith("_") && name.Length > 1)
      {
        var generatedName = name.Substring(1).FirstCharToUpper();
        return GetIdentifierResultOrDefault(identifier)?.Name ?? generatedName;
      }
      else
      {
        return name;
      }
    }

    private ITypeSymbol GetPropertyType(ResolvedExpressionNode identifier, bool isCommand)
    {
      // Command bindings get the Command type from the compilation, or null when the finder cannot
      // locate it; value bindings get the identifier's own type.
      if (!isCommand)
      {
        return GetIdentifierResultOrDefault(identifier);
      }
      else
      {
        return compilationTypeFinder.FindType(typeof(Command))?.Symbol;
      }
    }

    private static ITypeSymbol GetIdentifierResultOrDefault(ResolvedExpressionNode identifier)
    {
      // Tries the property type first, then the field type, then the method return type, and
      // yields null when the symbol is none of these.
      return identifier.Symbol.As<IPropertySymbol>()?.Type
        ?? identifier.Symbol.As<IFieldSymbol>()?.Type
        ?? identifier.Symbol.As<IMethodSymbol>()?.ReturnType;
    }
  }
}
