// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;

namespace DotVVM.Framework.Compilation.Parser.Binding.Parser
{
    /// <summary>
    /// A node of a parsed binding expression. Positions are relative to the tokenized string;
    /// the range comes from the node's tokens (a node without tokens, e.g. a missing name, is
    /// a zero-length range where it was expected).
    /// </summary>
    public abstract class BindingParserNode : ITextRange
    {
        private int emptyPosition;

        public List<BindingToken> Tokens { get; } = new List<BindingToken>();
        public List<string> NodeErrors { get; } = new List<string>();

        /// <summary>
        /// In this stub a node's start and end come from its first and last token, or from the
        /// position given to SetEmptyPosition when it has no tokens, so the range changes whenever
        /// Tokens changes. DotVVM's parser instead sets each node's StartPosition and Length when
        /// it builds the node.
        /// </summary>
        public int StartPosition => Tokens.Count > 0 ? Tokens[0].StartPosition : emptyPosition;
        public int EndPosition => Tokens.Count > 0 ? Tokens[Tokens.Count - 1].EndPosition : emptyPosition;
        public int Length => EndPosition - StartPosition;

        internal void SetEmptyPosition(int position) => emptyPosition = position;

        /// <summary>Direct children in source order.</summary>
        public virtual IEnumerable<BindingParserNode> EnumerateChildNodes() => Enumerable.Empty<BindingParserNode>();

        /// <summary>This node and all its descendants.</summary>
        public IEnumerable<BindingParserNode> EnumerateNodes()
        {
            yield return this;
            foreach (var child in EnumerateChildNodes())
            {
                if (child == null) continue;
                foreach (var node in child.EnumerateNodes())
                    yield return node;
            }
        }

        /// <summary>The source text of the node (without surrounding whitespace).</summary>
        public string ToDisplayString() => string.Concat(Tokens.Select(t => t.Text)).Trim();

        public override string ToString() => ToDisplayString();

        protected static IEnumerable<BindingParserNode> Children(params BindingParserNode[] nodes) => nodes.Where(n => n != null);
    }

    /// <summary>Several expressions where one was expected (the rest could not be joined to the first).</summary>
    public class MultiExpressionBindingParserNode : BindingParserNode
    {
        public MultiExpressionBindingParserNode(List<BindingParserNode> expressions) { Expressions = expressions; }
        public IReadOnlyList<BindingParserNode> Expressions { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Expressions;
    }

    /// <summary><c>first; second</c></summary>
    public class BlockBindingParserNode : BindingParserNode
    {
        public BlockBindingParserNode(BindingParserNode firstExpression, BindingParserNode secondExpression)
        {
            FirstExpression = firstExpression;
            SecondExpression = secondExpression;
        }
        public BindingParserNode FirstExpression { get; }
        public BindingParserNode SecondExpression { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(FirstExpression, SecondExpression);
    }

    /// <summary>An empty expression.</summary>
    public class VoidBindingParserNode : BindingParserNode
    {
    }

    public class ParenthesizedExpressionBindingParserNode : BindingParserNode
    {
        public ParenthesizedExpressionBindingParserNode(BindingParserNode innerExpression) { InnerExpression = innerExpression; }
        public BindingParserNode InnerExpression { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(InnerExpression);
    }

    /// <summary>null, true, false, a string, a char or a number.</summary>
    public class LiteralExpressionBindingParserNode : BindingParserNode
    {
        public LiteralExpressionBindingParserNode(object value) { Value = value; }
        public object Value { get; }
    }

    /// <summary><c>$"text {expr} {expr:format}"</c>: <see cref="Format"/> has the arguments replaced by <c>{0}</c>, <c>{1}</c>…</summary>
    public class InterpolatedStringBindingParserNode : BindingParserNode
    {
        public InterpolatedStringBindingParserNode(string format, List<BindingParserNode> arguments)
        {
            Format = format;
            Arguments = arguments;
        }
        public string Format { get; }
        public List<BindingParserNode> Arguments { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Arguments;
    }

    /// <summary>An interpolation argument with a format: <c>{expr:format}</c>.</summary>
    public class FormattedBindingParserNode : BindingParserNode
    {
        public FormattedBindingParserNode(BindingParserNode node, string format)
        {
            Node = node;
            Format = format;
        }
        public BindingParserNode Node { get; }
        public string Format { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(Node);
    }

    public abstract class IdentifierNameBindingParserNode : BindingParserNode
    {
        protected IdentifierNameBindingParserNode(string name) { Name = name; }
        public string Name { get; }
    }

    public class SimpleNameBindingParserNode : IdentifierNameBindingParserNode
    {
        public SimpleNameBindingParserNode(string name) : base(name) { }
    }

    /// <summary><c>Name&lt;T1, T2&gt;</c></summary>
    public class GenericNameBindingParserNode : IdentifierNameBindingParserNode
    {
        public GenericNameBindingParserNode(string name, List<TypeReferenceBindingParserNode> typeArguments) : base(name)
        {
            TypeArguments = typeArguments;
        }
        public List<TypeReferenceBindingParserNode> TypeArguments { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => TypeArguments;
    }

    /// <summary><c>target.Member</c></summary>
    public class MemberAccessBindingParserNode : BindingParserNode
    {
        public MemberAccessBindingParserNode(BindingParserNode targetExpression, IdentifierNameBindingParserNode memberNameExpression)
        {
            TargetExpression = targetExpression;
            MemberNameExpression = memberNameExpression;
        }
        public BindingParserNode TargetExpression { get; }
        public IdentifierNameBindingParserNode MemberNameExpression { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(TargetExpression, MemberNameExpression);
    }

    /// <summary><c>target(arguments)</c></summary>
    public class FunctionCallBindingParserNode : BindingParserNode
    {
        public FunctionCallBindingParserNode(BindingParserNode targetExpression, List<BindingParserNode> argumentExpressions)
        {
            TargetExpression = targetExpression;
            ArgumentExpressions = argumentExpressions;
        }
        public BindingParserNode TargetExpression { get; }
        public List<BindingParserNode> ArgumentExpressions { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(TargetExpression).Concat(ArgumentExpressions);
    }

    /// <summary><c>target[index]</c></summary>
    public class ArrayAccessBindingParserNode : BindingParserNode
    {
        public ArrayAccessBindingParserNode(BindingParserNode targetExpression, BindingParserNode arrayIndexExpression)
        {
            TargetExpression = targetExpression;
            ArrayIndexExpression = arrayIndexExpression;
        }
        public BindingParserNode TargetExpression { get; }
        public BindingParserNode ArrayIndexExpression { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(TargetExpression, ArrayIndexExpression);
    }

    /// <summary><c>[a, b, c]</c></summary>
    public class ArrayInitializerExpression : BindingParserNode
    {
        public ArrayInitializerExpression(List<BindingParserNode> elementInitializers) { ElementInitializers = elementInitializers; }
        public List<BindingParserNode> ElementInitializers { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => ElementInitializers;
    }

    /// <summary>A prefix operator (<c>!</c>, <c>-</c>, <c>+</c>; others are <see cref="BindingTokenType.UnsupportedOperator"/>).</summary>
    public class UnaryOperatorBindingParserNode : BindingParserNode
    {
        public UnaryOperatorBindingParserNode(BindingParserNode innerExpression, BindingTokenType @operator)
        {
            InnerExpression = innerExpression;
            Operator = @operator;
        }
        public BindingParserNode InnerExpression { get; }
        public BindingTokenType Operator { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(InnerExpression);
    }

    /// <summary>A binary operator, including the assignment.</summary>
    public class BinaryOperatorBindingParserNode : BindingParserNode
    {
        public BinaryOperatorBindingParserNode(BindingParserNode firstExpression, BindingParserNode secondExpression, BindingTokenType @operator)
        {
            FirstExpression = firstExpression;
            SecondExpression = secondExpression;
            Operator = @operator;
        }
        public BindingParserNode FirstExpression { get; }
        public BindingParserNode SecondExpression { get; }
        public BindingTokenType Operator { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(FirstExpression, SecondExpression);
    }

    /// <summary><c>condition ? trueExpression : falseExpression</c></summary>
    public class ConditionalExpressionBindingParserNode : BindingParserNode
    {
        public ConditionalExpressionBindingParserNode(BindingParserNode conditionExpression, BindingParserNode trueExpression, BindingParserNode falseExpression)
        {
            ConditionExpression = conditionExpression;
            TrueExpression = trueExpression;
            FalseExpression = falseExpression;
        }
        public BindingParserNode ConditionExpression { get; }
        public BindingParserNode TrueExpression { get; }
        public BindingParserNode FalseExpression { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(ConditionExpression, TrueExpression, FalseExpression);
    }

    /// <summary><c>x =&gt; body</c> or <c>(T x, y) =&gt; body</c></summary>
    public class LambdaBindingParserNode : BindingParserNode
    {
        public LambdaBindingParserNode(List<LambdaParameterBindingParserNode> parameterExpressions, BindingParserNode bodyExpression)
        {
            ParameterExpressions = parameterExpressions;
            BodyExpression = bodyExpression;
        }
        public List<LambdaParameterBindingParserNode> ParameterExpressions { get; }
        public BindingParserNode BodyExpression { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => ParameterExpressions.Cast<BindingParserNode>().Concat(Children(BodyExpression));
    }

    public class LambdaParameterBindingParserNode : BindingParserNode
    {
        public LambdaParameterBindingParserNode(TypeReferenceBindingParserNode type, SimpleNameBindingParserNode name)
        {
            Type = type;
            Name = name;
        }
        /// <summary>Null when the parameter type is not written.</summary>
        public TypeReferenceBindingParserNode Type { get; }
        public SimpleNameBindingParserNode Name { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(Type, Name);
    }

    /// <summary><c>Type.Name, AssemblyName</c></summary>
    public class AssemblyQualifiedNameBindingParserNode : BindingParserNode
    {
        public AssemblyQualifiedNameBindingParserNode(BindingParserNode typeName, BindingParserNode assemblyName)
        {
            TypeName = typeName;
            AssemblyName = assemblyName;
        }
        public BindingParserNode TypeName { get; }
        public BindingParserNode AssemblyName { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(TypeName, AssemblyName);
    }

    /// <summary>
    /// The value of a <c>@property</c> directive: <c>Type Name = initializer, Attribute.Property = value, …</c>;
    /// each attribute is an assignment whose left side is <c>AttributeType.Property</c>.
    /// </summary>
    public class PropertyDeclarationBindingParserNode : BindingParserNode
    {
        public PropertyDeclarationBindingParserNode(TypeReferenceBindingParserNode propertyType, SimpleNameBindingParserNode name, BindingParserNode initializer, List<BindingParserNode> attributes)
        {
            PropertyType = propertyType;
            Name = name;
            Initializer = initializer;
            Attributes = attributes;
        }
        public TypeReferenceBindingParserNode PropertyType { get; }
        public SimpleNameBindingParserNode Name { get; }
        /// <summary>Null when there is no initializer.</summary>
        public BindingParserNode Initializer { get; }
        public List<BindingParserNode> Attributes { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(PropertyType, Name, Initializer).Concat(Attributes);
    }

    /// <summary>A reference to a type (lambda parameter types, type arguments, directive types).</summary>
    public abstract class TypeReferenceBindingParserNode : BindingParserNode
    {
    }

    /// <summary>A named type: <see cref="Type"/> is a simple name, generic name or member access.</summary>
    public class ActualTypeReferenceBindingParserNode : TypeReferenceBindingParserNode
    {
        public ActualTypeReferenceBindingParserNode(BindingParserNode type) { Type = type; }
        public BindingParserNode Type { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(Type);
    }

    /// <summary><c>T[]</c></summary>
    public class ArrayTypeReferenceBindingParserNode : TypeReferenceBindingParserNode
    {
        public ArrayTypeReferenceBindingParserNode(TypeReferenceBindingParserNode elementType) { ElementType = elementType; }
        public TypeReferenceBindingParserNode ElementType { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(ElementType);
    }

    /// <summary><c>T&lt;A, B&gt;</c></summary>
    public class GenericTypeReferenceBindingParserNode : TypeReferenceBindingParserNode
    {
        public GenericTypeReferenceBindingParserNode(TypeReferenceBindingParserNode type, List<TypeReferenceBindingParserNode> arguments)
        {
            Type = type;
            Arguments = arguments;
        }
        public TypeReferenceBindingParserNode Type { get; }
        public List<TypeReferenceBindingParserNode> Arguments { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(Type).Concat(Arguments);
    }

    /// <summary><c>T?</c></summary>
    public class NullableTypeReferenceBindingParserNode : TypeReferenceBindingParserNode
    {
        public NullableTypeReferenceBindingParserNode(TypeReferenceBindingParserNode innerType) { InnerType = innerType; }
        public TypeReferenceBindingParserNode InnerType { get; }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(InnerType);
    }

    /// <summary>A C# keyword type: <c>int</c>, <c>string</c>, <c>bool</c>…</summary>
    public class PredefinedTypeBindingParserNode : TypeReferenceBindingParserNode
    {
        public PredefinedTypeBindingParserNode(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>A name with type arguments that may stand for a generic type or a generic method.</summary>
    public class TypeOrFunctionReferenceBindingParserNode : TypeReferenceBindingParserNode
    {
        public TypeOrFunctionReferenceBindingParserNode(BindingParserNode typeOrFunction, List<TypeReferenceBindingParserNode> typeArguments)
        {
            TypeOrFunction = typeOrFunction;
            TypeArguments = typeArguments;
        }
        public BindingParserNode TypeOrFunction { get; }
        public List<TypeReferenceBindingParserNode> TypeArguments { get; }

        /// <summary>The reference read as a type.</summary>
        public TypeReferenceBindingParserNode ToTypeReference()
        {
            var type = TypeOrFunction as TypeReferenceBindingParserNode ?? CopyRange(new ActualTypeReferenceBindingParserNode(TypeOrFunction), TypeOrFunction);
            if (TypeArguments.Count == 0)
                return type;
            return CopyRange(new GenericTypeReferenceBindingParserNode(type, TypeArguments), this);
        }

        private static T CopyRange<T>(T node, BindingParserNode from) where T : BindingParserNode
        {
            node.Tokens.AddRange(from.Tokens);
            node.SetEmptyPosition(from.StartPosition);
            return node;
        }
        public override IEnumerable<BindingParserNode> EnumerateChildNodes() => Children(TypeOrFunction).Concat(TypeArguments);
    }
}
