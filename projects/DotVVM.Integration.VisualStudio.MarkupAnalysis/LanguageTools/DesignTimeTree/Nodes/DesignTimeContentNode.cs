using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    /// <summary>
    /// Base of the nodes that hold child controls and property setters: controls and the page root.
    /// </summary>
    public abstract class DesignTimeContentNode : DesignTimeTreeNode, IAbstractContentNode
    {
        private readonly List<DesignTimeControl> content = new List<DesignTimeControl>();

        /// <summary>
        /// Set by the tree resolver when the content is resolved lazily; it runs on the first read
        /// of Content.
        /// </summary>
        public Action ResolveContentAction { get; set; }

        public List<DesignTimeControl> Content
        {
            get
            {
                var resolveContent = ResolveContentAction;
                if (resolveContent != null)
                {
                    ResolveContentAction = null;
                    resolveContent();
                }
                return content;
            }
        }

        IEnumerable<IAbstractControl> IAbstractContentNode.Content => Content;
        IDataContextStack IAbstractContentNode.DataContextTypeStack => DataContextTypeStack;

        public Dictionary<DesignTimePropertyDescriptorBase, DesignTimePropertySetter> Properties { get; } =
            new Dictionary<DesignTimePropertyDescriptorBase, DesignTimePropertySetter>();

        public IControlResolverMetadata Metadata { get; }

        public DesignTimeDataContextStack DataContextTypeStack { get; }

        public DesignTimeContentNode(DothtmlNode node, IControlResolverMetadata metadata, IDataContextStack dataContext) : base(node)
        {
            this.Metadata = metadata;
            this.DataContextTypeStack = dataContext as DesignTimeDataContextStack;
        }

        public void AddChildControl(DesignTimeControl child)
        {
            content.Add(child);
            child.Parent = this;
        }

        /// <summary>
        /// A second setter for the same descriptor replaces the first one.
        /// </summary>
        public void SetProperty(DesignTimePropertySetter setter)
        {
            Properties[setter.Property] = setter;
            setter.Parent = this;
        }

        public bool HasProperty(IPropertyDescriptor property)
        {
            return property != null && Properties.Keys.Any(k => k == property || k.FullName == property.FullName);
        }

        /// <summary>
        /// The setter of an HTML attribute: a member of the unprefixed property group.
        /// </summary>
        public DesignTimePropertySetter GetHtmlAttribute(string attributeName)
        {
            return Properties.FirstOrDefault(p => p.Key is DesignTimeGroupPropertyDescriptor g && g.PropertyGroup.Prefixes.Contains("")
                && string.Equals(g.GroupMemberName, attributeName, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>
        /// Descends into the child control whose markup (content included) holds the position;
        /// when none does, this node is the innermost control there.
        /// </summary>
        public virtual DesignTimeContentNode FindControl(int cursorPosition)
        {
            foreach (var c in Content)
            {
                if (c.DothtmlNode.ContainsPositionIncludingContent(cursorPosition))
                {
                    return c.FindControl(cursorPosition);
                }
            }
            return this;
        }

        /// <summary>
        /// The direct child controls.
        /// </summary>
        public virtual IEnumerable<DesignTimeControl> GetAllChildren()
        {
            return Content;
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            foreach (var c in Content)
            {
                c.Accept(visitor);
            }
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            return Content;
        }
    }
}
