/*
 * Adapts EnvDTE and VSLangProj collections, which offer only non-generic enumeration, to typed
 * IEnumerable sequences so LINQ can run over projects, project items, properties and references.
 * Each method is lazy: the underlying collection is walked only when the result is enumerated, and
 * walked again on every enumeration.
 */
using System.Collections.Generic;
using EnvDTE;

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
			foreach (ProjectItem projItem in projsItems)
			{
				yield return projItem;
			}
		}
		public static IEnumerable<Property> ToEnumerable(this Properties properties)
		{
			foreach (Property property in properties)
			{
				yield return property;
			}
		}
		public static IEnumerable<VSLangProj.Reference> ToEnumerable(this VSLangProj.References properties)
		{
			foreach (VSLangProj.Reference property in properties)
			{
				yield return property;
			}
		}
    }
}
