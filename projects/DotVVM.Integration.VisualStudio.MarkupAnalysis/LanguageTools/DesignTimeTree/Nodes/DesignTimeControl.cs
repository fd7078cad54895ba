/*
 * Represents a resolved control in the design-time markup tree and connects its property setters
 * to lookup, cursor hit-testing and visitor traversal. TryGetProperty, FindControl, GetAllChildren
 * and GetChildren all read the inherited Properties map. As a result, controls nested in control,
 * collection and template properties are reached alongside ordinary content. AcceptChildren visits
 * every property setter before the base content. While doing so, it reports each required property
 * that has no setter as an error on the markup node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    /// <summary>
    /// The debugger shows the debugView text without quotes, so a control appears as its type name
    /// plus its tag.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{" + nameof(debugView) + ",nq}")]
    public class DesignTimeControl: DesignTimeContentNode, IAbstractControl
    {
        /// <summary>
        /// Projects each map entry lazily into an interface-typed pair, so IAbstractControl callers
        /// see the same setters.
        /// </summary>
        IEnumerable<KeyValuePair<IPropertyDescriptor, IAbstractPropertySetter>> IAbstractControl.Properties => Properties.Select(p => new KeyValuePair<IPropertyDescriptor, IAbstractPropertySetter>(p.Key, p.Value));
        public object[] ConstructorParameters { get; set; }

        IEnumerable<IPropertyDescriptor> IAbstractControl.PropertyNames => Properties.Keys;


        public DesignTimeControl(DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlNode node, IControlResolverMetadata metadata, IDataContextStack dataContext) : base(node, metadata, dataContext)
        {
        }

        public bool TryGetProperty(IPropertyDescriptor property, out IAbstractPropertySetter value)
        {
            DesignTimePropertySetter setter = null;
            // Fast path: a direct key lookup, possible only when the descriptor is the design-time
            // type the map is keyed by.
            var found = property is DesignTimePropertyDescriptor designTimeProperty && Properties.TryGetValue(designTimeProperty, out setter);

            if (!found)
            {
                // Fallback linear scan by full name, which also finds entries when the caller
                // passes a descriptor of another type. The DataContext pair treats the
                // bindable-control and bindable-object names as the same property. The first match
                // wins.
                foreach (var k in Properties)
                {
                    if (k.Key.FullName == property.FullName || (k.Key.FullName == "DotvvmBindableControl.DataContext" && property.FullName == "DotvvmBindableObject.DataContext"))
                    {
                        found = true;
                        setter = k.Value;
                        break;
                    }
                }
            }
            value = setter;
            return found;
        }

        public override DesignTimeContentNode FindControl(int cursorPosition)
        {
            // Claims the cursor when it lies on this control's own markup. The root node is
            // excluded so the search continues into its properties and content.
            if (DesignTimeTreeUtils.ContainsPosition(DothtmlNode, cursorPosition) && !(DothtmlNode is DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlRootNode))
            {
                return this;
            }
            // Otherwise searches controls nested in property setters, in the map's enumeration
            // order, and returns the first non-null hit. Bindings and plain values are skipped,
            // and base content is searched last.
            foreach (var property in Properties)
            {
                if (property.Value is DesignTimePropertyControl pc)
                {
                    var control = pc.FindControl(cursorPosition);
                    if (control != null) return control;
                }
                else if (property.Value is DesignTimePropertyControlCollection pcc)
                {
                    var control = pcc.FindControl(cursorPosition);
                    if (control != null) return control;
                }
                else if (property.Value is DesignTimePropertyTemplate pt)
                {
                    var control = pt.FindControl(cursorPosition);
                    if (control != null) return control;
                }
            }
            return base.FindControl(cursorPosition);
        }

        public override IEnumerable<DesignTimeControl> GetAllChildren()
        {
            // Yields the base children, then controls inside template properties, then
            // control-collection properties, then single-control properties.
            return base.GetAllChildren()
                .Concat(Properties.Values.OfType<DesignTimePropertyTemplate>().SelectMany(s => s.Content))
                .Concat(Properties.Values.OfType<DesignTimePropertyControlCollection>().SelectMany(s => s.Controls))
                .Concat(Properties.Values.OfType<DesignTimePropertyControl>().Select(s => s.Control));
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitControl(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            // Starts from every required property in the metadata and strikes out each one that
            // has a setter. For example, with required A and B and only A set, the error names B.
            var missingRequiredProperties = Metadata.AllProperties.Where(p => p.MarkupOptions.Required).ToHashSet();

            foreach (var property in Properties.Values)
            {
                property.Accept(visitor);
                if (missingRequiredProperties.Contains(property.Property))
                    missingRequiredProperties.Remove(property.Property);
            }

            if (missingRequiredProperties.Count > 0)
            {
                var names = string.Join(", ", missingRequiredProperties.Select(p => p.Name));
                DothtmlNode.AddError("One or multiple missing required properties encountered: " + names);
            }

            // Property setters are visited before the control's content.
            base.AcceptChildren(visitor);
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            // Property setters follow the base children.
            return base.GetChildren().Concat(Properties.Values);
        }

        string debugView
        {
            get
            {
                // For an element node with tag dot:Button this yields "Control 'Button'
                // <dot:Button >"; other nodes get only the first part.
                var s = $"Control '{Metadata.Type.Name}'";
                if (DothtmlNode is DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlElementNode elem)
                {
                    s += " <" + elem.FullTagName + " >";
                }
                return s;
            }
        }
    }
}
