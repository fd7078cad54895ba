/*
 * Finds the project that contains a text buffer's file by passing the buffer's forward-slash path
 * to the project system service.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using System;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class IProjectSystemServiceExtensions
    {
        public static async Task<ProjectInfo?> GetContainingFileProject(this IProjectSystemService service, Microsoft.VisualStudio.Text.ITextBuffer buffer)
        {
            var filePath = buffer.GetFileName();
            if (filePath == null)
                return null;

            // The lookup itself is asynchronous; the path string is computed synchronously before
            // awaiting.
            return await service.GetProjectByContainedFilePathAsync(filePath);
        }
    }
}
