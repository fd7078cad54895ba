/*
 * Plain data holder for an assembly's name, full name and location.
 */
namespace DotVVM.Integration.VisualStudio.VSShared.Configuration.DTOs
{
    public class AssemblyDTO
    {
        public string Name { get; set; }

        public string FullName { get; set; }

        public string Location { get; set; }
    }
}
