/*
 * Finds the Roslyn project in a workspace's current solution whose file path equals a given path.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn
{
    public static class WorkspaceExtensions
    {
        /// <summary>
        /// Gets the Roslyn project in the specified workspace.
        /// </summary>
        public static Project GetRoslynProject(this Workspace workspace, string projectFullName)
        {
            if (projectFullName == null) throw new ArgumentNullException(nameof(projectFullName));
            // A null workspace gives null. The path must match FilePath exactly as a string,
            // including case and path form.
            return workspace?.CurrentSolution?.Projects?.FirstOrDefault(p => p.FilePath == projectFullName);
        }
    }
}
