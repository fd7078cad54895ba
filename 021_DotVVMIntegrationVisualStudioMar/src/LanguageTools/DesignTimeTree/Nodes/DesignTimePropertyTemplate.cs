/*
 * Design-time node for a template property whose content is a list of controls. It parents each
 * control, searches them for the cursor, and walks them in list order for visitors and tree
 * enumeration.
 */
using System.Collections.Generic;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimePropertyTemplate : DesignTimePropertySetter, IAbstractPropertyTemplate
    {
        public List<DesignTimeControl> Content { get; }
        IEnumerable<IAbstractControl> IAbstractPropertyTemplate.Content => Content;

        public DesignTimePropertyTemplate(DothtmlNode node, DesignTimePropertyDescriptorBase property, List<DesignTimeControl> content) : base(node, property)
        {
            Content = content;
            // Each content control gets this template as Parent, so TreeRoot lookups from inside
            // the template climb through it.
            content.ForEach(c => { c.Parent = this; });
        }

        /// <summary>
        /// The node's own span and the range up to its end tag are both tested, so a cursor in a
        /// control's inner content matches too. The first matching control wins.
        /// </summary>
        public DesignTimeContentNode FindControl(int cursorPosition)
        {
            foreach (var control in Content)
            {
                // ContainsPosition accepts the opening position itself, which the content test
                // excludes when an end tag exists. For example, an element starting at 10 matches
                // cursor 10 only through the first test.
                if (DesignTimeTreeUtils.ContainsPosition(control.DothtmlNode, cursorPosition) || DesignTimeTreeUtils.ContainsPositionIncludingContent(control.DothtmlNode, cursorPosition))
                {
                    return control.FindControl(cursorPosition);
                }
            }
            // Null means no content control covers the cursor.
            return null;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitPropertyTemplate(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            foreach (var control in Content)
            {
                control.Accept(visitor);
            }
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            // Returns the list itself, not a copy.
            return Content;
        }
    }
}
