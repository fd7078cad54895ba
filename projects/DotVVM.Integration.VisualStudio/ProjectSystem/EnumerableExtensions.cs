/*
 * Adapts the non-generic COM collections Projects, ProjectItems, Properties and References to
 * typed IEnumerable sequences so LINQ can be used on them. Each method is an iterator, so the
 * collection is enumerated only when the result is, and each element is cast to the named type.
 */
using System.Collections.Generic;
using EnvDTE;
using VSLangProj;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<Project> ToEnumerable(this Projects projs)
        {
            foreach (Project proj in projs)
            {
                yield return proj;
            }
        }

        public static IEnumerable<ProjectItem> ToEnumerable(this ProjectItems projsItems)
        {
            foreach (ProjectItem proj in projsItems)
            {
                yield return proj;
            }
        }

        public static IEnumerable<Property> ToEnumerable(this Properties properties)
        {
            foreach (Property prop in properties)
            {
                yield return prop;
            }
        }

        public static IEnumerable<Reference> ToEnumerable(this References properties)
        {
            foreach (Reference prop in properties)
            {
                yield return prop;
            }
        }
    }
}
