/*
 * Runs DotvvmProjectWizard with template parameters as Visual Studio passes them, and checks the
 * generated sample project. RunWizard calls RunStarted with the parameters and then
 * GenerateSample. GenerateSample writes into a per-test temp folder through FolderProject, or into
 * the in-memory RecordingProject. The tests assert which files exist, their namespaces and
 * fragments of their content, and the dependencies it returns. The generators' GetDependencies is
 * also called directly to check the NuGet, Libman and assembly references for several option sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotVVM.Integration.VisualStudio.DotvvmWizard;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Dialogs;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Libman;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Samples;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Samples.Base;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples;
using Microsoft.VisualStudio.TemplateWizard;
using Xunit;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so each test gets its
    /// own folder, which is removed afterwards.
    /// </summary>
    public class NewProjectTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the folder name is unique per
        /// instance.
        /// </summary>
        private readonly string projectDirectory = Path.Combine(Path.GetTempPath(), "DotvvmWizardTests", Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The tests that use RecordingProject or only call GetDependencies never create the
            // folder, hence the check before deleting.
            if (Directory.Exists(projectDirectory))
            {
                // true deletes recursively, including all generated subfolders.
                Directory.Delete(projectDirectory, true);
            }
        }

        /// <summary>
        /// Files generated only with CRUD or authentication. The full ASP.NET Core test expects all
        /// of them, and the plain OWIN test expects none.
        /// </summary>
        private static readonly string[] CrudAndAuthenticationFiles =
        {
            "DAL/StudentDbContext.cs",
            "DAL/Entities/Student.cs",
            "Services/StudentService.cs",
            "Services/UserService.cs",
            "Resources/Texts.Designer.cs",
            "Models/StudentDetailModel.cs",
            "Models/StudentListModel.cs",
            "ViewModels/CRUD/CreateViewModel.cs",
            "ViewModels/CRUD/DetailViewModel.cs",
            "ViewModels/CRUD/EditViewModel.cs",
            "ViewModels/Authentication/SignInViewModel.cs",
            "ViewModels/Authentication/RegisterViewModel.cs",
            "Views/CRUD/Create.dothtml",
            "Views/CRUD/Detail.dothtml",
            "Views/CRUD/Edit.dothtml",
            "Views/Authentication/SignIn.dothtml",
            "Views/Authentication/Register.dothtml",
        };

        /// <summary>
        /// Turns absolute paths into sorted paths relative to the project folder with forward
        /// slashes. The +1 drops the separator after the folder, so
        /// "&lt;folder&gt;\DAL\Entities\Student.cs" becomes "DAL/Entities/Student.cs", matching the
        /// lists above.
        /// </summary>
        private string[] GeneratedFiles() => Directory.GetFiles(projectDirectory, "*", SearchOption.AllDirectories)
            .Select(f => f.Substring(projectDirectory.Length + 1).Replace('\\', '/'))
            .OrderBy(f => f)
            .ToArray();

        private string Read(string relativePath) => File.ReadAllText(Path.Combine(projectDirectory, relativePath));

        /// <summary>
        /// The wizard gets its parameters in RunStarted, called with no automation object, as a new
        /// project and with no custom parameters; GenerateSample runs only after that.
        /// </summary>
        private (DotvvmProjectWizard wizard, ProjectDependencies dependencies) RunWizard(Dictionary<string, string> parameters)
        {
            var wizard = new DotvvmProjectWizard();
            wizard.RunStarted(null, parameters, WizardRunKind.AsNewProject, new object[0]);
            var dependencies = wizard.GenerateSample(new FolderProject(projectDirectory));
            return (wizard, dependencies);
        }

        [Fact]
        public void AspNetCoreProject_WithCrudAndAuthentication_WritesTheSampleUnderTheRootNamespace()
        {
            // "$AddAuthentication$" is "True" with a capital T, yet the authentication files are
            // expected, so that casing is accepted as well.
            var (_, dependencies) = RunWizard(new Dictionary<string, string>
            {
                ["$safeprojectname$"] = "Contoso.School",
                ["$AspNetCore$"] = "true",
                ["$AddCrud$"] = "true",
                ["$AddAuthentication$"] = "True",
                ["$aspnetcoreversion$"] = "Net80",
            });

            var files = GeneratedFiles();
            // Every CRUD and authentication file, plus the ASP.NET Core base files, must appear.
            foreach (var expected in CrudAndAuthenticationFiles.Concat(new[]
                     {
                         "DotvvmStartup.cs", "Startup.cs", "Program.cs", "appsettings.json",
                         "ViewModels/DefaultViewModel.cs", "ViewModels/MasterPageViewModel.cs",
                         "Views/Default.dothtml", "Views/MasterPage.dotmaster", "GettingStarted.html",
                     }))
            {
                Assert.Contains(expected, files);
            }
            // OWIN-only files stay out.
            Assert.DoesNotContain("Web.config", files);

            // Every generated C# file except Program.cs must declare a namespace starting with the
            // root namespace; Program.cs is checked through its using directive instead.
            foreach (var csFile in files.Where(f => f.EndsWith(".cs", StringComparison.Ordinal) && f != "Program.cs"))
            {
                Assert.Contains("namespace Contoso.School", Read(csFile));
            }
            Assert.Contains("using Contoso.School.Services;", Read("Program.cs"));
            Assert.Contains("services.AddDbContext<StudentDbContext>", Read("Startup.cs"));
            Assert.Contains("Microsoft.AspNetCore.Identity.EntityFrameworkCore", Read("DAL/StudentDbContext.cs"));
            // The view's view-model type is written as the full type name followed by the assembly
            // name "Contoso.School".
            Assert.Contains("ViewModels.CRUD.CreateViewModel, Contoso.School", Read("Views/CRUD/Create.dothtml"));

            // EF Core packages in the chosen ASP.NET Core version, each once.
            var efCore = dependencies.NugetPackages.Where(p => p.Id.StartsWith("Microsoft.EntityFrameworkCore", StringComparison.Ordinal) || p.Id.StartsWith("Microsoft.AspNetCore.Identity", StringComparison.Ordinal)).ToList();
            // Comparing the whole sequence also fails on a duplicate, so each EF Core and Identity
            // package appears exactly once and in this order.
            Assert.Equal(new[] { "Microsoft.EntityFrameworkCore", "Microsoft.EntityFrameworkCore.SqlServer", "Microsoft.AspNetCore.Identity.EntityFrameworkCore" }, efCore.Select(p => p.Id));
            // "Net80" selects version 8.0.14 for all of them.
            Assert.All(efCore, p => Assert.Equal("8.0.14", p.Version));
            Assert.Contains(dependencies.NugetPackages, p => p.Id == "DotVVM.AspNetCore");
        }

        [Fact]
        public void AspNetCoreProject_WithAuthenticationOnly_ImportsTheCookieEventsNamespace()
        {
            // Authentication without CRUD still needs the cookie events type and its namespace
            // import.
            RunWizard(new Dictionary<string, string>
            {
                ["$safeprojectname$"] = "Contoso.Login",
                ["$AspNetCore$"] = "true",
                ["$AddAuthentication$"] = "true",
                ["$aspnetcoreversion$"] = "Net80",
            });

            foreach (var file in new[] { "Program.cs", "Startup.cs" })
            {
                // Both Program.cs and Startup.cs must contain the events and the using directive.
                Assert.Contains("new CookieAuthenticationEvents", Read(file));
                Assert.Contains("using Microsoft.AspNetCore.Authentication.Cookies;", Read(file));
            }
        }

        [Fact]
        public void AspNetCoreProject_WithCrud_BindsAttributesWithSingleBraces()
        {
            RunWizard(new Dictionary<string, string>
            {
                ["$safeprojectname$"] = "Contoso.Crud",
                ["$AspNetCore$"] = "true",
                ["$AddCrud$"] = "true",
                ["$aspnetcoreversion$"] = "Net80",
            });

            // Bindings in generated views use single braces, as in "{value: ...}".
            Assert.Contains("<dot:Literal Text=\"{value: Student.EnrollmentDate}\"", Read("Views/CRUD/Detail.dothtml"));
            Assert.Contains("Param-Id=\"{value: Id}\"", Read("Views/Default.dothtml"));
            // No attribute value in the default view may start with doubled braces.
            Assert.DoesNotContain("=\"{{", Read("Views/Default.dothtml"));
        }

        [Fact]
        public void OwinProject_WithoutCrudAndAuthentication_LeavesTheirFilesOut()
        {
            // "$AspNetCore$" false selects the OWIN sample, and with no "$AddCrud$" or
            // "$AddAuthentication$" entries neither option is set.
            RunWizard(new Dictionary<string, string>
            {
                ["$safeprojectname$"] = "PlainSite",
                ["$AspNetCore$"] = "false",
            });

            var files = GeneratedFiles();
            foreach (var expected in new[] { "Startup.cs", "ViewModels/DefaultViewModel.cs", "ViewModels/MasterPageViewModel.cs", "Views/Default.dothtml", "Views/MasterPage.dotmaster", "GettingStarted.html" })
            {
                Assert.Contains(expected, files);
            }
            // Web.config only carries the database connection of the samples.
            foreach (var left in CrudAndAuthenticationFiles.Concat(new[] { "Web.config", "Program.cs", "appsettings.json", "DotvvmStartup.cs" }))
            {
                // None of the CRUD or authentication files, nor Web.config, nor the ASP.NET
                // Core-only Program.cs, appsettings.json and DotvvmStartup.cs may appear.
                Assert.DoesNotContain(left, files);
            }
            Assert.Contains("namespace PlainSite", Read("Startup.cs"));
            Assert.Contains("app.UseDotVVM<DotvvmStartup>", Read("Startup.cs"));
            // Without CRUD, Startup does not mention the student service.
            Assert.DoesNotContain("StudentService", Read("Startup.cs"));
        }

        /// <summary>
        /// An IProject that records each AddFile call in order, ignoring the encoding and writing
        /// nothing to disk. Its project path is "project", so recorded paths start with that
        /// folder.
        /// </summary>
        private class RecordingProject : IProject
        {
            public List<KeyValuePair<string, string>> Files { get; } = new List<KeyValuePair<string, string>>();

            public void AddFile(string filePath, string fileContent, System.Text.Encoding encoding) => Files.Add(new KeyValuePair<string, string>(filePath, fileContent));

            public string GetProjectPath() => "project";
        }

        [Fact]
        public void OwinProject_WithCrud_WritesEachFileOnce_WithTheEntityFramework6Context()
        {
            var wizard = new DotvvmProjectWizard();
            // No "$AspNetCore$" entry is given, so the OWIN sample is generated.
            wizard.RunStarted(null, new Dictionary<string, string> { ["$safeprojectname$"] = "OwinCrud", ["$AddCrud$"] = "true" }, WizardRunKind.AsNewProject, new object[0]);
            var project = new RecordingProject();

            wizard.GenerateSample(project);

            var paths = project.Files.Select(f => f.Key).ToList();
            // The list equals its distinct copy only when no path was added twice.
            Assert.Equal(paths.Distinct(), paths);
            // Single fails unless the context file was added exactly once at
            // "project/DAL/StudentDbContext.cs", joined with the platform's separator.
            var context = project.Files.Single(f => f.Key == Path.Combine("project", "DAL", "StudentDbContext.cs")).Value;
            Assert.Contains("using System.Data.Entity;", context);
            // The OWIN context uses Entity Framework 6, not EF Core.
            Assert.DoesNotContain("EntityFrameworkCore", context);
        }

        [Fact]
        public void OwinDependencies_AreListedOnceEach_AndAzureAdAddsTheConfigurationReference()
        {
            // Turns on every option that adds OWIN dependencies at once, so overlapping packages
            // would show up as duplicates.
            var viewModel = new SampleTemplateViewModel
            {
                RootNamespace = "App",
                DotvvmPackagesVersion = NugetPackage.StableDotvvmVersion,
                AddCrud = true,
                AddAuthentication = true,
                AddCookieAuth = true,
                AddBootstrapControls = true,
                AddBusinessPack = true,
            };

            var dependencies = new OwinSampleGenerator().GetDependencies(viewModel);

            // Duplicates are checked on id and version together.
            var ids = dependencies.NugetPackages.Select(p => p.Id + "/" + p.Version).ToList();
            Assert.Equal(ids.Distinct(), ids);
            Assert.Contains(NugetPackage.EntityFramework, dependencies.NugetPackages);
            Assert.Contains(NugetPackage.jQuery, dependencies.NugetPackages);
            // Cookie authentication adds no assembly references.
            Assert.Empty(dependencies.ReferencedAssemblies);

            viewModel.AddCookieAuth = false;
            viewModel.AddAzureAdAuth = true;
            // Switching to Azure AD authentication adds exactly one reference,
            // System.Configuration.
            Assert.Equal(new[] { "System.Configuration" }, new OwinSampleGenerator().GetDependencies(viewModel).ReferencedAssemblies);
        }

        [Fact]
        public void AspNetCoreDependencies_LibmanLibrariesBringTheLibmanBuildPackage()
        {
            // nameof gives the string "Net90", the same form the wizard receives as its version
            // parameter.
            var viewModel = new SampleTemplateViewModel
            {
                RootNamespace = "App",
                AspNetCore = true,
                AspNetCoreVersion = nameof(NetCoreVersion.Net90),
                DotvvmPackagesVersion = NugetPackage.StableDotvvmVersion,
                AddBootstrapFour = true,
                AddjQuery = true,
            };
            var generator = new AspNetCoreSampleGenerator();

            var withLibraries = generator.GetDependencies(viewModel);
            // Client libraries come as Libman packages in this order, jQuery before Bootstrap 4.
            Assert.Equal(new[] { LibmanPackage.jQuery, LibmanPackage.BootstrapFour }, withLibraries.LibmanPackages);
            // Any Libman package brings the Libman build NuGet package with it.
            Assert.Contains(NugetPackage.MicrosoftWebLibraryManagerBuild, withLibraries.NugetPackages);

            // The Bootstrap 4 controls package replaces the plain library.
            viewModel.AddjQuery = false;
            viewModel.AddBootstrapFourControls = true;
            var withControls = generator.GetDependencies(viewModel);
            // AddBootstrapFour is still true, yet with the controls turned on and jQuery off no
            // Libman package remains, so the Libman build package is dropped too.
            Assert.Empty(withControls.LibmanPackages);
            Assert.DoesNotContain(NugetPackage.MicrosoftWebLibraryManagerBuild, withControls.NugetPackages);
            Assert.Contains(withControls.NugetPackages, p => p.Id == "DotVVM.Controls.Bootstrap4");
        }

        [Fact]
        public void AspNetCoreDependencies_UnknownAspNetCoreVersionIsRefused()
        {
            // "Net70" is not an accepted version, so dependency generation throws
            // ArgumentException.
            var viewModel = new SampleTemplateViewModel { AspNetCore = true, AspNetCoreVersion = "Net70", DotvvmPackagesVersion = NugetPackage.StableDotvvmVersion };

            Assert.Throws<ArgumentException>(() => new AspNetCoreSampleGenerator().GetDependencies(viewModel));
        }
    }
}
