/*
 * Syntax-level helpers: one calls SemanticModel's non-public GetOperationCore through reflection,
 * two find nodes or data through syntax annotations, and IsSameAs decides whether two member
 * declarations clash by name, comparing parameter types only when both members are methods.
 */
using System;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn
{
    public static class SyntaxExtensions
    {
        public static IOperation GetOperationCore(this SemanticModel model, SyntaxNode syntax)
        {
            // Called by name with a default cancellation token, so this depends on the loaded
            // Roslyn still having a GetOperationCore method with this signature.
            return ReflectionHelper.InvokeMethod(model, "GetOperationCore", syntax, default(System.Threading.CancellationToken)).CastTo<IOperation>();
        }

        public static SyntaxNode GetNodeByAnnotation(this SyntaxNode node, string annotationKind, string annotation)
        {
            // Only the first annotation of the kind on each node is compared; SingleOrDefault
            // throws if more than one node carries a matching annotation.
            return node.GetAnnotatedNodes(annotationKind)
                .SingleOrDefault(n => n.GetAnnotations(annotationKind).First().Data == annotation);
        }

        public static string GetAnnotationInherited(this SyntaxNode node, string kind)
        {
            // Returns the data of the first matching annotation on the nearest node that has one.
            // The loop ends at a node without a parent, so an annotation that sits only on the
            // tree root gives null.
            while (node.Parent != null)
            {
                foreach (var annotation in node.GetAnnotations(kind))
                {
                    return annotation.Data;
                }
                node = node.Parent;
            }
            return null;
        }

        public static bool IsSameAs(
            this MemberDeclarationSyntax originalMember,
            MemberDeclarationSyntax newMember)
        {
            // Properties, fields and methods clash when they share an identifier; for a field, any
            // one of its declared variables is enough.
            if (originalMember is PropertyDeclarationSyntax property)
            {
                if (newMember is PropertyDeclarationSyntax propertyDeclaration)
                {
                    return property.Identifier.ValueText == propertyDeclaration.Identifier.ValueText;
                }
                else if (newMember is MethodDeclarationSyntax methodDeclaration)
                {
                    return property.Identifier.ValueText == methodDeclaration.Identifier.ValueText;
                }
                else if (newMember is FieldDeclarationSyntax fieldDeclaration)
                {
                    return fieldDeclaration.Declaration.Variables.Any(v => v.Identifier.ValueText == property.Identifier.ValueText);
                }
            }
            else if (originalMember is FieldDeclarationSyntax field)
            {
                if (newMember is PropertyDeclarationSyntax propertyDeclaration)
                {
                    return field.Declaration.Variables.Any(v => v.Identifier.ValueText == propertyDeclaration.Identifier.ValueText);
                }
                else if (newMember is FieldDeclarationSyntax fieldDeclaration)
                {
                    return field.Declaration.Variables.Any(v => fieldDeclaration.Declaration.Variables.Any(v2 => v2.Identifier.ValueText == v.Identifier.ValueText));
                }
                else if (newMember is MethodDeclarationSyntax methodDeclaration)
                {
                    return field.Declaration.Variables.Any(v => v.Identifier.ValueText == methodDeclaration.Identifier.ValueText);
                }
            }
            else if (originalMember is MethodDeclarationSyntax method)
            {
                if (newMember is PropertyDeclarationSyntax propertyDeclaration)
                {
                    return propertyDeclaration.Identifier.ValueText == method.Identifier.ValueText;
                }
                else if (newMember is FieldDeclarationSyntax fieldDeclaration)
                {
                    return fieldDeclaration.Declaration.Variables.Any(v => v.Identifier.ValueText == method.Identifier.ValueText);
                }
                else if (newMember is MethodDeclarationSyntax newMethod)
                {
                    // Two methods match only when their names, parameter counts and the text of
                    // each positional parameter type are all equal: Foo(int a) matches Foo(int b),
                    // but Foo(int) does not match Foo(System.Int32).
                    if (newMethod.Identifier.ValueText == method.Identifier.ValueText)
                    {
                        var parameters1 = newMethod.ParameterList.Parameters;
                        var parameters2 = method.ParameterList.Parameters;

                        if (parameters1.Count == parameters2.Count)
                        {
                            for (int i = 0; i < parameters1.Count; i++)
                            {
                                var p1 = parameters1[i];
                                var p2 = parameters2[i];
                
                                if (p1.Type.ToString() != p2.Type.ToString()) return false;
                            }
                            return true;
                        }
                    }
                    return false;
                }
            }
            // Any other member kind, such as events or constructors, is never treated as the same.
            return false;
        }
    }
}
