/*
 * Abstract base of every design-time tree node. It holds the markup node and a Parent link and
 * implements the framework's tree-node interface. It also declares the visitor and
 * child-enumeration members that subclasses implement.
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
        public virtual DothtmlNode DothtmlNode { get; set; }
        public DesignTimeTreeNode Parent { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IAbstractTreeRoot IAbstractTreeNode.TreeRoot
        {
            get
            {
                DesignTimeTreeNode current;
                // Climbs Parent links to the topmost node. The cast succeeds only if that node is
                // a tree root, so every node must be parented up to one.
                for (current = this; current.Parent != null; current = current.Parent);
                return (IAbstractTreeRoot)current;
            }
        }

        IAbstractTreeNode IAbstractTreeNode.Parent => Parent;

        public DesignTimeTreeNode(DothtmlNode node)
        {
            DothtmlNode = node;
        }

        public abstract void Accept(IDesignTimeTreeVisitor visitor);
        public abstract void AcceptChildren(IDesignTimeTreeVisitor visitor);
        public abstract IEnumerable<DesignTimeTreeNode> GetChildren();
    }
}
