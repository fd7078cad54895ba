/*
 * A plain, settable data carrier for a resource's URL, code, file path, assembly, name and debug
 * file path.
 */
namespace DotVVM.Integration.VisualStudio.VSShared.Configuration.DTOs
{
    public class ResourceLocationHierarchyDTO
    {
        public string Url { get; set; }

        public string Code { get; set; }

        public string FilePath { get; set; }

        public string Assembly { get; set; }

        public string Name { get; set; }

        public string DebugFilePath { get; set; }
    }
}
