// Stand-in for the DTE solution's project templates (EnvDTE80.Solution2, as the package's UI-testing handler creates a
// project): the one project template installed is the extension's DotVVM project, whose wizard is DotvvmProjectWizard.
// Adding a project from it runs the wizard into the project's folder (as the host's `wizard` job runs it) and opens the
// folder as a project of the solution. Members the package does not call throw NotSupportedException.
using System;
using System.IO;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class HostDteSolution : EnvDTE80.Solution2
    {
        /// <summary>The extension's project template, under the templates of its language.</summary>
        private const string DotvvmProjectTemplate = @"ProjectTemplates\CSharp\Web\1033\DotvvmProject.zip";

        /// <summary>The path of an installed project template by its name under its language (the parameters after '|' kept).</summary>
        public string GetProjectTemplate(string TemplateName, string Language)
        {
            var template = $@"ProjectTemplates\{Language}\{TemplateName}";
            return IsDotvvmProject(template) ? template : throw new FileNotFoundException($"No project template {TemplateName} for {Language}.");
        }

        /// <summary>Creates the project from the template in the folder, its wizard writing its files, and adds it to the solution.</summary>
        public EnvDTE.Project AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive = false)
        {
            if (!IsDotvvmProject(FileName))
                throw new FileNotFoundException($"No project template {FileName}.");
            Program.RunWizard(Destination, ProjectName);
            WebProject.Open(dte.Host, Destination);
            return dte.Host.Solution.Projects.Last().Project;
        }

        private static bool IsDotvvmProject(string template) => string.Equals(template.Split('|')[0], DotvvmProjectTemplate, StringComparison.OrdinalIgnoreCase);

        global::EnvDTE.DTE global::EnvDTE80.Solution2.DTE { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE80.Solution2.Parent { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Properties global::EnvDTE80.Solution2.Properties { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE80.Solution2.IsDirty { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.Solution2.get_TemplatePath(global::System.String @ProjectType) { throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.Solution2.FullName { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE80.Solution2.Saved { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Globals global::EnvDTE80.Solution2.Globals { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.AddIns global::EnvDTE80.Solution2.AddIns { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE80.Solution2.get_Extender(global::System.String @ExtenderName) { throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE80.Solution2.ExtenderNames { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.Solution2.ExtenderCATID { get => throw new global::System.NotSupportedException(); }
        void global::EnvDTE80.Solution2.SaveAs(global::System.String @FileName) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.Project global::EnvDTE80.Solution2.AddFromFile(global::System.String @FileName, global::System.Boolean @Exclusive) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE80.Solution2.Remove(global::EnvDTE.Project @proj) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE80.Solution2.Create(global::System.String @Destination, global::System.String @Name) { throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.Solution2.ProjectItemsTemplatePath(global::System.String @ProjectKind) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.Project global::EnvDTE80.Solution2.AddSolutionFolder(global::System.String @Name) { throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.Solution2.GetProjectItemTemplate(global::System.String @TemplateName, global::System.String @Language) { throw new global::System.NotSupportedException(); }
    }
}
