/*
 * Finds the deepest data-context stack shared by a set of stacks. Each stack is walked up to the
 * root, or to the first ancestor whose data-context type equals commonRootStack's, and the walk is
 * reversed into a root-first path. The paths are cut to their common prefix, and the last item of
 * that prefix is the answer. For A>B>C and A>B>D the paths share [A, B], so B is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Utils;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
    public class LowestCommonDataContextFinder
    {
        public IDataContextStack Find(List<IDataContextStack> startingStacks, IDataContextStack commonRootStack = null) 
        {
            List<IDataContextStack> path = null;
            foreach (var dataContextStack in startingStacks) 
            {
                var dataContexts = GetPathToRoot(dataContextStack, commonRootStack).Reverse().ToList();
                if (path == null)
                {
                    path = dataContexts;
                }
                else
                {
                    path = GetCommonPrefix(path, dataContexts).ToList();
                }
            }

            // An empty list, or a null stack anywhere in it (which gives an empty path), yields
            // null.
            return path?.LastOrDefault();
        }

        private IEnumerable<T> GetCommonPrefix<T>(List<T> leftPath, List<T> rightPath) where T: class
        {
            var shortPath = leftPath.Count <= rightPath.Count ? leftPath : rightPath;
            var longPath = rightPath.Count >= leftPath.Count ? rightPath : leftPath;
            for (var i = 0; i < shortPath.Count; i++) 
            {
                // T is a class, so != compares references: paths match only where they hold the
                // same stack instances.
                if (shortPath[i] != longPath[i])
                {
                    break;
                }
                yield return shortPath[i];
            }
        }

        private IEnumerable<IDataContextStack> GetPathToRoot(IDataContextStack control, IDataContextStack commonRootStack = null)
        {
            if (control == null)
            {
                yield break;
            }
            var current = control;
            yield return current;
            // The walk is lazy and includes both the starting stack and the stack where it stops.
            while (!AreEqual(commonRootStack, current))
            {
                current = current.Parent;
                yield return current;
            }

        }

        private static bool AreEqual(IDataContextStack commonRootStack, IDataContextStack current)
        {
            var currentDesignTyp = current.DataContextType?.CastTo<DesignTimeTypeDescriptor>();
            // Without a commonRootStack the walk ends at the root of the chain.
            if (commonRootStack == null)
            {
                return current.Parent == null;
            }
            var rootDesignTyp = commonRootStack.DataContextType?.CastTo<DesignTimeTypeDescriptor>();
            // Two null types count as equal and one null as different; otherwise IsEqualTo
            // compares the design-time types, not the stack instances.
            if (currentDesignTyp == null && rootDesignTyp == null)
            {
                return true;
            }
            if (currentDesignTyp == null || rootDesignTyp == null)
            {
                return false;
            }
            return currentDesignTyp.IsEqualTo(rootDesignTyp);
        }
    }
}
