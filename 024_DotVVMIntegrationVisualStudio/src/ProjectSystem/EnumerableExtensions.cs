/*
 * Exposes the non-generic DTE collections Projects, ProjectItems and Properties as typed, deferred
 * sequences, so LINQ can run over them.
 */
using System.Collections.Generic;
using EnvDTE;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<Project> ToEnumerable(this Projects projs)
        {
            // The foreach casts each element to Project, and nothing is read until the caller
            // iterates.
            foreach(Project p in projs)
            {
                 yield return p;
            }
        }

        public static IEnumerable<ProjectItem> ToEnumerable(this ProjectItems projsItems)
        {
            foreach (ProjectItem p in projsItems)
            {
                yield return p;
            }
        }

        public static IEnumerable<Property> ToEnumerable(this Properties properties)
        {
            foreach (Property p in properties)
            {
                yield return p;
            }
        }
    }
}
