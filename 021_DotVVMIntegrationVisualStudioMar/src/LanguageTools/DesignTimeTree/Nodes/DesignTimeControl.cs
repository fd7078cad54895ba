/*
 * Design-time node for a markup control that keeps its property setters in a dictionary keyed by
 * property descriptor. Tree walks combine those setters with the base content node's children:
 * visitors see the properties first and then the content, and cursor lookup checks the control's
 * own markup before controls held in property controls, collections and templates.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    [System.Diagnostics.DebuggerDisplay("{debugView,nq}")]
    public class DesignTimeControl : DesignTimeContentNode, IAbstractControl
    {
        IEnumerable<IPropertyDescriptor> IAbstractControl.PropertyNames => Properties.Keys;

        public Dictionary<DesignTimePropertyDescriptorBase, DesignTimePropertySetter> Properties { get; } =
            new Dictionary<DesignTimePropertyDescriptorBase, DesignTimePropertySetter>();

        public object[] ConstructorParameters { get; set; }

        public DesignTimeControl(DothtmlNode node, IControlResolverMetadata metadata, IDataContextStack dataContext)
            : base(node, metadata, dataContext) { }

        /// <summary>
        /// A DesignTimePropertyDescriptor is looked up directly by key. Any other descriptor, or a
        /// failed lookup, falls back to a linear scan that compares FullName.
        /// </summary>
        public bool TryGetProperty(IPropertyDescriptor property, out IAbstractPropertySetter value)
        {
            DesignTimePropertySetter setValue = null;
            var success = property is DesignTimePropertyDescriptor && Properties.TryGetValue((DesignTimePropertyDescriptorBase)(property as DesignTimePropertyDescriptor), out setValue);

            if (!success)
            {
                foreach (var prop in Properties)
                {
                    // && binds tighter than ||, so a match is either equal full names or the one
                    // pair where a stored DotvvmBindableControl.DataContext answers a request for
                    // DotvvmBindableObject.DataContext.
                    if (prop.Key.FullName == property.FullName || prop.Key.FullName == "DotvvmBindableControl.DataContext" && property.FullName == "DotvvmBindableObject.DataContext")
                    {
                        success = true;
                        setValue = prop.Value;
                        break;
                    }
                }
            }
            value = setValue;
            return success;
        }

        public void SetProperty(DesignTimePropertySetter setter)
        {
            // A setter for a property already present replaces the earlier one, so the last setter
            // wins, and the control becomes that setter's parent.
            Properties[setter.Property] = setter;
            setter.Parent = this;
        }

        public override DesignTimeContentNode FindControl(int cursorPosition)
        {
            // A cursor within the control's own markup returns the control itself, before any
            // property content is searched.
            if (DesignTimeTreeUtils.ContainsPosition(DothtmlNode, cursorPosition))
            {
                return this;
            }
            // Property controls, collections and templates are searched in dictionary order, and
            // the first non-null hit wins. Other setter kinds are skipped.
            foreach (var prop in Properties)
            {
                if (prop.Value is DesignTimePropertyControl propertyControl)
                {
                    var foundControl = propertyControl.FindControl(cursorPosition);
                    if (foundControl != null)
                    {
                        return foundControl;
                    }
                }
                else if (prop.Value is DesignTimePropertyControlCollection collection)
                {
                    var foundControl = collection.FindControl(cursorPosition);
                    if (foundControl != null)
                    {
                        return foundControl;
                    }
                }
                else if (prop.Value is DesignTimePropertyTemplate template)
                {
                    var foundControl = template.FindControl(cursorPosition);
                    if (foundControl != null)
                    {
                        return foundControl;
                    }
                }
            }

            return base.FindControl(cursorPosition);
        }

        /// <summary>
        /// Includes controls held in template, collection and single-control properties, besides
        /// the base content children.
        /// </summary>
        public override IEnumerable<DesignTimeControl> GetAllChildren() =>
            base.GetAllChildren()
                .Concat(Properties.Values.OfType<DesignTimePropertyTemplate>().SelectMany(s => s.Content))
                .Concat(Properties.Values.OfType<DesignTimePropertyControlCollection>().SelectMany(s => s.Controls))
                .Concat(Properties.Values.OfType<DesignTimePropertyControl>().Select(s => s.Control));

        public override void Accept(IDesignTimeTreeVisitor visitor) => visitor.VisitControl(this);

        /// <summary>
        /// Property setters are visited before the base content children.
        /// </summary>
        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            foreach (var prop in Properties.Values)
            {
                prop.Accept(visitor);
            }
            base.AcceptChildren(visitor);
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
            => Enumerable.Concat<DesignTimeTreeNode>(base.GetChildren(), Properties.Values);

        /// <summary>
        /// Shown by DebuggerDisplay: the control type name, plus the tag name when the node is an
        /// element.
        /// </summary>
        string debugView =>
            $"Control '{Metadata.Type.Name}'" + (DothtmlNode is DothtmlElementNode d ? $" <{d.FullTagName} >" : null);
    }
}
