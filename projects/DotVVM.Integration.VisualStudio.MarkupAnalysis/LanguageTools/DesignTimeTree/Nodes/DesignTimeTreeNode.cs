/*
 * Abstract base of every design-time tree node. It keeps the parsed markup node and a settable
 * parent link, and it declares the visitor hooks and the child listing that subclasses supply.
 * Parent links are set by the parent nodes' constructors and let the framework interface find the
 * tree root.
 */
using System.Collections.Generic;
using System.Diagnostics;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public abstract class DesignTimeTreeNode : IAbstractTreeNode
    {
        public abstract void Accept(IDesignTimeTreeVisitor visitor);
        public abstract void AcceptChildren(IDesignTimeTreeVisitor visitor);

        public virtual DothtmlNode DothtmlNode { get; set; }

        public DesignTimeTreeNode Parent { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IAbstractTreeRoot IAbstractTreeNode.TreeRoot
        {
            get
            {
                // Follows the parent links to the topmost node and casts it. If that node is not
                // an IAbstractTreeRoot, for example a node whose parent was never set, the cast
                // throws InvalidCastException.
                var node = this;
                while(node.Parent != null)
                {
                    node = node.Parent;
                }
                return (IAbstractTreeRoot)node;
            }
        }

        IAbstractTreeNode IAbstractTreeNode.Parent
        {
            get { return Parent; }
        }

        public DesignTimeTreeNode(DothtmlNode node)
        {
            this.DothtmlNode = node;
        }

        public abstract IEnumerable<DesignTimeTreeNode> GetChildren();
    }
}
