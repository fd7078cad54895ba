using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense
{
    public static class DothtmlFileContextExtensions
    {
        /// <summary>
        /// Returns true if the DesignTimeTreeRoot was created successfully
        /// </summary>
        public static bool TryGetTree(this DothtmlFileContext context)
        {
            DesignTimeTreeRoot tree;
            Exception exception;
            return context.TryGetTree(out tree, out exception);
        }


        /// <summary>
        /// Returns true if the DesignTimeTreeRoot was created successfully and sets tree to created value
        /// </summary>
        public static bool TryGetTree(this DothtmlFileContext context, out DesignTimeTreeRoot tree, out Exception exception)
        {
            exception = null;
            tree = null;

            try
            {
                // Reading DesignTimeTree or Root can throw. Any exception is caught and passed
                // back through the out parameter instead of being rethrown, and tree stays null.
                tree = context.DesignTimeTree.Root;

                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }
    }
}
