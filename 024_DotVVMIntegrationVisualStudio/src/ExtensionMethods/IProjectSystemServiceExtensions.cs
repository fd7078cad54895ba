/*
 * Finds the project that contains a text buffer's file by taking the buffer's path and asking the
 * project service for it.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class IProjectSystemServiceExtensions
	{
		public static ProjectInfo GetContainingFileProject(this IProjectSystemService service, ITextBuffer buffer)
		{
			var fileName = buffer.GetFileName();
			// Null means the buffer's persistence object gave no path; a buffer with no VS buffer
			// gets "no-name", which is passed on.
			if (fileName == null)
			{
				return null;
			}
			return service.GetProjectByContainedFilePath(fileName);
		}
	}
}
