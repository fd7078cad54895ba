// Stand-in for Visual Studio's project automation as the package reads it: the C# project's VSProject object with its
// references. Members the package does not call throw NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>The project's VSLangProj automation object (what Project.Object is for a C# project).</summary>
    public sealed class HostVsProject : VSLangProj.VSProject
    {
        /// <summary>
        /// Turns each path into a HostReference at once, keeping the given order, so every assembly
        /// file is read while this object is built. A single path that is missing or is not a .NET
        /// assembly makes the whole constructor throw.
        /// </summary>
        public HostVsProject(EnvDTE.Project project, IEnumerable<string> referencePaths)
        {
            Project = project;
            References = new HostReferences(referencePaths.Select(p => new HostReference(p)).ToList());
        }

        public EnvDTE.Project Project { get; }
        /// <summary>
        /// Fixed at construction. HostReferences.Add and the other changing members throw, so the
        /// same references are seen for the life of this object.
        /// </summary>
        public VSLangProj.References References { get; }

        global::VSLangProj.BuildManager global::VSLangProj.VSProject.BuildManager { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::VSLangProj.VSProject.DTE { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItem global::VSLangProj.VSProject.WebReferencesFolder { get => throw new global::System.NotSupportedException(); }
        global::System.String global::VSLangProj.VSProject.TemplatePath { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::VSLangProj.VSProject.WorkOffline { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::VSLangProj.Imports global::VSLangProj.VSProject.Imports { get => throw new global::System.NotSupportedException(); }
        global::VSLangProj.VSProjectEvents global::VSLangProj.VSProject.Events { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItem global::VSLangProj.VSProject.CreateWebReferencesFolder() { throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItem global::VSLangProj.VSProject.AddWebReference(global::System.String @bstrUrl) { throw new global::System.NotSupportedException(); }
        void global::VSLangProj.VSProject.Refresh() { throw new global::System.NotSupportedException(); }
        void global::VSLangProj.VSProject.CopyProject(global::System.String @bstrDestFolder, global::System.String @bstrDestUNCPath, global::VSLangProj.prjCopyProjectOption @copyProjectOption, global::System.String @bstrUsername, global::System.String @bstrPassword) { throw new global::System.NotSupportedException(); }
        void global::VSLangProj.VSProject.Exec(global::VSLangProj.prjExecCommand @command, global::System.Int32 @bSuppressUI, global::System.Object @varIn, out global::System.Object @pVarOut) { @pVarOut = default; throw new global::System.NotSupportedException(); }
        void global::VSLangProj.VSProject.GenerateKeyPairFiles(global::System.String @strPublicPrivateFile, global::System.String @strPublicOnlyFile) { throw new global::System.NotSupportedException(); }
        global::System.String global::VSLangProj.VSProject.GetUniqueFilename(global::System.Object @pDispatch, global::System.String @bstrRoot, global::System.String @bstrDesiredExt) { throw new global::System.NotSupportedException(); }
    }

    /// <summary>The project's references, as enumerated by the package.</summary>
    public sealed class HostReferences : VSLangProj.References
    {
        /// <summary>
        /// The list passed in is kept, not copied. HostVsProject passes a list it makes with ToList
        /// for this purpose.
        /// </summary>
        private readonly IList<HostReference> references;

        public HostReferences(IList<HostReference> references) { this.references = references; }

        /// <summary>
        /// Count and the enumerator are the only members that answer. Item and Find throw, so a
        /// reference can be found only by enumerating.
        /// </summary>
        public int Count => references.Count;
        /// <summary>
        /// Yields the HostReference objects in the order of the paths the project was built with.
        /// </summary>
        public IEnumerator GetEnumerator() => references.GetEnumerator();

        global::EnvDTE.DTE global::VSLangProj.References.DTE { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::VSLangProj.References.Parent { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Project global::VSLangProj.References.ContainingProject { get => throw new global::System.NotSupportedException(); }
        global::VSLangProj.Reference global::VSLangProj.References.Item(global::System.Object @index) { throw new global::System.NotSupportedException(); }
        global::VSLangProj.Reference global::VSLangProj.References.Find(global::System.String @bstrIdentity) { throw new global::System.NotSupportedException(); }
        global::VSLangProj.Reference global::VSLangProj.References.Add(global::System.String @bstrPath) { throw new global::System.NotSupportedException(); }
        global::VSLangProj.Reference global::VSLangProj.References.AddActiveX(global::System.String @bstrTypeLibGuid, global::System.Int32 @lMajorVer, global::System.Int32 @lMinorVer, global::System.Int32 @lLocaleId, global::System.String @bstrWrapperTool) { throw new global::System.NotSupportedException(); }
        global::VSLangProj.Reference global::VSLangProj.References.AddProject(global::EnvDTE.Project @pProject) { throw new global::System.NotSupportedException(); }
    }

    /// <summary>An assembly reference: its name and version are read from the file.</summary>
    public sealed class HostReference : VSLangProj.Reference
    {
        /// <summary>
        /// Reads the identity from the file's manifest through AssemblyName.GetAssemblyName, which
        /// does not load the assembly into the process. It throws FileNotFoundException for a
        /// missing file and BadImageFormatException for a file that is not an assembly.
        /// </summary>
        public HostReference(string path)
        {
            // Path keeps the string exactly as given, whether relative or full.
            Path = path;
            var name = AssemblyName.GetAssemblyName(path);
            // Name is the assembly's simple name from its metadata, not the file name: a file
            // Foo.dll whose assembly is named Bar gives Bar.
            Name = name.Name;
            // Version is the four-part form, e.g. 1.2.0.0. MajorVersion, MinorVersion and the
            // other numeric parts throw, so a caller that needs them must parse this string.
            Version = name.Version.ToString();
        }

        public string Name { get; }
        public string Path { get; }
        public string Version { get; }
        /// <summary>
        /// Null for every reference here, so each one reads as a plain assembly reference rather
        /// than a reference to another project.
        /// </summary>
        public EnvDTE.Project SourceProject => null;

        global::EnvDTE.DTE global::VSLangProj.Reference.DTE { get => throw new global::System.NotSupportedException(); }
        global::VSLangProj.References global::VSLangProj.Reference.Collection { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Project global::VSLangProj.Reference.ContainingProject { get => throw new global::System.NotSupportedException(); }
        /// <summary>
        /// Type and Identity throw too, so a reference can be told apart only by SourceProject,
        /// Name, Path and Version.
        /// </summary>
        global::VSLangProj.prjReferenceType global::VSLangProj.Reference.Type { get => throw new global::System.NotSupportedException(); }
        global::System.String global::VSLangProj.Reference.Identity { get => throw new global::System.NotSupportedException(); }
        global::System.String global::VSLangProj.Reference.Description { get => throw new global::System.NotSupportedException(); }
        global::System.String global::VSLangProj.Reference.Culture { get => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::VSLangProj.Reference.MajorVersion { get => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::VSLangProj.Reference.MinorVersion { get => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::VSLangProj.Reference.RevisionNumber { get => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::VSLangProj.Reference.BuildNumber { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::VSLangProj.Reference.StrongName { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::VSLangProj.Reference.CopyLocal { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.Object global::VSLangProj.Reference.ExtenderNames { get => throw new global::System.NotSupportedException(); }
        global::System.String global::VSLangProj.Reference.ExtenderCATID { get => throw new global::System.NotSupportedException(); }
        global::System.String global::VSLangProj.Reference.PublicKeyToken { get => throw new global::System.NotSupportedException(); }
        void global::VSLangProj.Reference.Remove() { throw new global::System.NotSupportedException(); }
        global::System.Object global::VSLangProj.Reference.get_Extender(global::System.String @ExtenderName) { throw new global::System.NotSupportedException(); }
    }
}
