/*
 * Adds a DotVVM project template to Visual Studio's web project template repository at run time.
 * It finds an already loaded assembly whose name contains Microsoft.VisualStudio.Web.Project and
 * resolves its types by full name. Repository objects are created and edited through reflection.
 * Template values are first written into plain property-bag classes and then copied onto the
 * reflected instances by property name. One base template and two display templates are
 * registered, one per UI filter. VsTemplateImplementation is a separate settable IVsTemplate whose
 * images are read through delegates.
 */
using Microsoft.VisualStudio.TemplateProviders.Templates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DotVVM.Integration.VisualStudio.Internals
{
    public static class OneAspNetTemplateRegistration
    {
        /// <summary>
        /// Guards the one-time search for the web project assembly.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Stays null until a matching assembly is found. Every later call searches again while it
        /// is null, and every type lookup below depends on it.
        /// </summary>
        private static Assembly _webProjectAssembly;
        /// <summary>
        /// Folder named Resources beside this extension's assembly; the icon and preview image
        /// paths are built from it.
        /// </summary>
        public static string DotvvmIconPath = Path.Combine(Path.GetDirectoryName(typeof(OneAspNetTemplateRegistration).Assembly.Location), "Resources");

        /// <summary>
        /// Must run only after the web project assembly is loaded; otherwise it returns without
        /// doing anything. Any exception ends registration silently. Steps already done, such as
        /// adding the base template, are not undone.
        /// </summary>
        public static void RegisterDotvvmTemplate(IServiceProvider serviceProvider)
        {
            try
            {
                if (!EnsureAssemblyLoaded())
                {
                    return;
                }

                // Always passes true, so the .NET Core template folder is used.
                var path = GetDotvvmProjectTemplate(serviceProvider, true);
                var repositoryType = GetTypeFromWebProject("Microsoft.VisualStudio.Web.Project.TemplatesRepository");
                // Activator picks the repository constructor that matches a service provider and
                // the language string.
                var repository = Activator.CreateInstance(repositoryType, new object[] { serviceProvider, "CSharp" });

                var method = repository.GetType().GetMethod("GetTemplateProviderForBaseTemplate");
                // Asks for the provider tied to the built-in empty .NET Core web template. Its
                // BaseProjectTemplates and DisplayTemplates collections are the ones changed
                // below.
                var repImage = method.Invoke(repository, BindingFlags.Default, null, new string[] { "Microsoft.NetCore.CSharp.EmptyWeb", "CSharp" }, CultureInfo.CurrentCulture);
                // GetPropertyValue returns null when repImage is null or lacks the property, which
                // makes the check further down end registration.
                var baseTemplates = GetPropertyValue(repImage, "BaseProjectTemplates");
               
                // The same template ID is used as the key when adding to BaseProjectTemplates and
                // as BaseTemplateID in RegisterDisplayTemplate, so the display entries point at
                // this base entry.
                var baseFake = new BaseProjectTemplateFake()
                {
                    TemplateID = "DovvmNetCoreBaseApp",
                    DefaultContext = "WebCore",
                    NugetRepository = "",
                    DefaultPlatform = "1.1",
                    VSTemplatePath = path
                };

                // The reflected type needs a public parameterless constructor. MapProperties then
                // fills it with the same-named values from baseFake.
                var bnBase = GetNewInstance("Microsoft.VisualStudio.Web.Project.BaseProjectTemplate");
                MapProperties(bnBase, baseFake);

                // Without the base collection nothing is added, so no display templates are
                // registered either.
                if(baseTemplates == null) {
                    return;
                }

                // Calls the collection's two-argument Add with the template ID and the instance.
                // If Add throws, for example on a repeated registration, the catch stops the run
                // before any display template is added.
                baseTemplates.GetType().GetMethod("Add").Invoke(baseTemplates, BindingFlags.Default, null, new object[] { "DovvmNetCoreBaseApp", bnBase }, CultureInfo.CurrentCulture);
                
                // Registers two display entries for the same base template: the first is filtered
                // to WebCore, the second to WebCoreFullFramework.
                RegisterDisplayTemplate(repImage, false);
                RegisterDisplayTemplate(repImage, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns a folder path beside this assembly, ending in a backslash. For example, with the
        /// assembly in folder X, netCore true gives X\ProjectTemplates\CSharp\.NET
        /// Core\1033\PT.AspNetCore.NetCore\ and false gives
        /// X\ProjectTemplates\CSharp\Web\1033\PT.Owin\. The serviceProvider is not read.
        /// </summary>
        private static string GetDotvvmProjectTemplate(IServiceProvider serviceProvider, bool netCore)
        {
            var coreSubpath = @"ProjectTemplates\CSharp\.NET Core\1033\PT.AspNetCore.NetCore\";
            var webSubpath = @"ProjectTemplates\CSharp\Web\1033\PT.Owin\";
            return Path.Combine(Path.GetDirectoryName(typeof(OneAspNetTemplateRegistration).Assembly.Location), netCore ? coreSubpath : webSubpath);
        }

        /// <summary>
        /// Double-checked locking. The outer check skips the lock once the assembly is cached, and
        /// the inner check stops a second thread that waited on the lock from searching again.
        /// Returns false while no matching assembly is loaded.
        /// </summary>
        private static bool EnsureAssemblyLoaded()
        {
            if (_webProjectAssembly == null)
            {
                lock (_lock)
                {
                    if (_webProjectAssembly == null)
                    {
                        _webProjectAssembly = GetWebProjectAssembly();
                    }
                }
            }
            return _webProjectAssembly != null;
        }

        /// <summary>
        /// Builds one ProjectTemplateUI entry and appends it to the provider's DisplayTemplates.
        /// </summary>
        private static void RegisterDisplayTemplate(object provider, bool fullFw)
        {
            // For fullFw false the filter string becomes "NetCoreProject;WebCore"; for true it
            // becomes "NetCoreProject;WebCoreFullFramework".
            var asmFilter = fullFw ? "WebCoreFullFramework" : "WebCore";
            var fake = new ProjectTemplateUIDataFake()
            {
                UIFilters = "NetCoreProject;" + asmFilter,
                BaseTemplateID = "DovvmNetCoreBaseApp",
                Language = "CSharp",
                LearnMoreLink = "https://project-info.example",
                Name = "DotVVM Project",
                Description = "DotVVM on .NET Core project.",
                Summary = "DotVVM on .NET Core project.",
                Icon = Path.Combine(DotvvmIconPath, "dotvvmproj_256x256.png"),
                PreviewImage = Path.Combine(DotvvmIconPath, "dotvvmproj_256x256.png"),
                Order = 10000           
            };

            var instance = GetNewInstance("Microsoft.VisualStudio.Web.Project.ProjectTemplateUI");
            // Only properties whose names exist on both types are copied. Other properties of the
            // target keep the values set by its constructor.
            instance = MapProperties(instance, fake);
            // GetProperty returns null when SupportedAuthentications does not exist; the SetValue
            // further down would then throw and end registration.
            var property = GetProperty(instance, "SupportedAuthentications");
            var listInstance = GetListInstance();

            var authType = GetTypeFromWebProject("Microsoft.VisualStudio.Web.Project.AuthenticationType");
            Array enums = authType.GetEnumValues();
            // Matches enum values by name and adds only NoAuth. If no value has that name, the
            // list stays empty and the template offers no authentication choices.
            foreach (var item in enums)
            {
                if (item.ToString() == "NoAuth")
                {
                    listInstance.GetType().GetMethod("Add").Invoke(listInstance, BindingFlags.Default, null, new object[] { item }, CultureInfo.CurrentCulture);
                    break;
                }
            }

            property.SetValue(instance, listInstance);

            var displayTemplates = GetPropertyValue(provider, "DisplayTemplates");
            displayTemplates.GetType().GetMethod("Add").Invoke(displayTemplates, BindingFlags.Default, null, new object[] { instance }, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// For each public property of the source, it sets the first target property with the same
        /// name. Values are not converted, so an incompatible type or a target property without a
        /// setter makes SetValue throw. It returns the same target object.
        /// </summary>
        private static object MapProperties(object to, object from)
        {
            var fProps = from.GetType().GetProperties();
            var tProps = to.GetType().GetProperties();

            foreach (var fprop in fProps)
            {
                var value = fprop.GetValue(from);
                tProps.FirstOrDefault(s => s.Name == fprop.Name)?.SetValue(to, value);
            }

            return to;
        }

        /// <summary>
        /// Creates an empty List&lt;AuthenticationType&gt; closed over the type from the web
        /// project assembly, so it can be assigned to SupportedAuthentications.
        /// </summary>
        private static object GetListInstance()
        {
            Type listType = typeof(List<>);
            Type[] typeArgs = { GetTypeFromWebProject("Microsoft.VisualStudio.Web.Project.AuthenticationType") };
            Type compType = listType.MakeGenericType(typeArgs);

            return Activator.CreateInstance(compType);
        }

        /// <summary>
        /// Requires a public parameterless constructor. If the type name does not resolve, the
        /// lookup returns null and CreateInstance throws.
        /// </summary>
        private static object GetNewInstance(string type)
        {
            var baseType = GetTypeFromWebProject(type);
            return Activator.CreateInstance(baseType);
        }

        /// <summary>
        /// Null-safe on both the object and the property, unlike GetProperty below.
        /// </summary>
        private static object GetPropertyValue(object obj, string name)
        {
            return obj?.GetType().GetProperty(name)?.GetValue(obj);
        }

        private static PropertyInfo GetProperty(object obj, string name)
        {
            return obj.GetType().GetProperty(name);
        }

        private static void SetPropertyValue(object obj, string name, object value)
        {
            obj.GetType().GetProperty(name).SetValue(obj, value);
        }

        /// <summary>
        /// Builds an assembly-qualified name such as "Namespace.Type, &lt;assembly full name&gt;".
        /// Type.GetType returns null when the type is not found, and _webProjectAssembly must
        /// already be set.
        /// </summary>
        private static Type GetTypeFromWebProject(string type)
        {
            return Type.GetType(type + ", " + _webProjectAssembly.FullName);
        }

        /// <summary>
        /// Searches only assemblies already loaded into the current AppDomain and never loads one.
        /// The first full name containing the substring wins.
        /// </summary>
        private static Assembly GetWebProjectAssembly()
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(s => s.FullName.Contains("Microsoft.VisualStudio.Web.Project"));
        }
    }

    /// <summary>
    /// Property names match those of the reflected ProjectTemplateUI, so MapProperties can copy
    /// them across.
    /// </summary>
    public class ProjectTemplateUIDataFake
    {
        public string BaseTemplateID { get; set; }
        public string Name { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string LearnMoreLink { get; set; }
        public string PreviewImage { get; set; }
        public string Icon { get; set; }
        public int Order { get; set; }
        public string Language { get; set; }
        public string UIFilters { get; set; }
    }

    /// <summary>
    /// Property names match those of the reflected BaseProjectTemplate, so MapProperties can copy
    /// them across.
    /// </summary>
    public class BaseProjectTemplateFake
    {
        public string TemplateID { get; set; }
        public string DefaultContext { get; set; }
        public string DefaultPlatform { get; set; }
        public string VSTemplatePath { get; set; }
        public string NugetRepository { get; set; }
    }

    /// <summary>
    /// Settable IVsTemplate whose properties can be assigned freely. It is ordered by FullPath.
    /// </summary>
    class VsTemplateImplementation : IComparable, IVsTemplate
    {
        public bool AddDefaultExtension { get; set; }
        public string ApplicationCategoryId { get; set; }
        public bool CreateNewFolder { get; set; }
        public string DefaultName { get; set; }
        public string Description { get; set; }
        public string FullPath { get; set; }
        public string Id { get; set; }
        public string InstallationMoniker { get; set; }
        public bool IsBlankSolution { get; set; }
        public bool IsBreadcrumbTemplate { get; set; }
        public bool IsCodeSeparationEnabled { get; set; }
        public bool IsDeferredSaveProject { get; set; }
        public bool IsItemTemplate { get; set; }
        public bool IsLocalTemplate { get; set; }
        public bool IsLocationBrowseButtonEnabled { get; set; }
        public bool IsLocationFieldDisabled { get; set; }
        public bool IsMasterPageEnabled { get; set; }
        public bool IsNameFieldDisabled { get; set; }
        public bool IsProjectTemplate { get; set; }
        public bool IsSample { get; set; }
        public bool IsSelected { get; set; }
        public bool IsSolutionTemplate { get; set; }
        public bool IsTrusted { get; set; }

        /// <summary>
        /// Each image property reads through its delegate on every get. The setter replaces the
        /// delegate with one that returns the fixed value, and an unset delegate makes the getter
        /// return null.
        /// </summary>
        public System.Func<System.Windows.Media.Imaging.BitmapSource> MediumThumbnailImageFunc;
        public System.Windows.Media.Imaging.BitmapSource MediumThumbnailImage
        {
            get { return MediumThumbnailImageFunc?.Invoke(); }
            set { MediumThumbnailImageFunc = () => value; }
        }

        public string MinFxVersion { get; set; }
        public string MRUPrefix { get; set; }
        public string Name { get; set; }
        public string NonLocalizedCategoryFullName { get; set; }
        public string NonLocalizedName { get; set; }
        public string NonNullName { get; set; }

        public System.Func<System.Windows.Media.Imaging.BitmapSource> PreviewImageFunc;
        public System.Windows.Media.Imaging.BitmapSource PreviewImage
        {
            get { return PreviewImageFunc?.Invoke(); }
            set { PreviewImageFunc = () => value; }
        }

        public float Priority { get; set; }
        public string ProjectType { get; set; }
        public bool ProvideDefaultName { get; set; }
        public bool RequiresNewFolder { get; set; }

        public System.Func<System.Windows.Media.Imaging.BitmapSource> SmallThumbnailImageFunc;
        public System.Windows.Media.Imaging.BitmapSource SmallThumbnailImage
        {
            get { return SmallThumbnailImageFunc?.Invoke(); }
            set { SmallThumbnailImageFunc = () => value; }
        }

        public string Tags { get; set; }
        public string TemplateId { get; set; }
        public VsTemplateFileType TemplateType { get; set; }
        public IReadOnlyCollection<TemplateTag> TemplateTags { get; set; }

        /// <summary>
        /// Always null; this property cannot be set.
        /// </summary>
        public string MaxFxVersion { get => null; }

        /// <summary>
        /// Ordinal comparison of FullPath values. A null or non-IVsTemplate argument compares
        /// against "", so any non-empty FullPath sorts after it.
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.CompareOrdinal(this.FullPath, (obj as IVsTemplate)?.FullPath ?? "");
        }

        /// <summary>
        /// Copies the listed values once. The three images are taken through delegates that read
        /// the source template on each access, so the clone shows the source's current images and
        /// keeps a reference to the source.
        /// </summary>
        public static VsTemplateImplementation CloneTemplate(IVsTemplate template)
        {
            return new VsTemplateImplementation()
            {
                AddDefaultExtension = template.AddDefaultExtension,
                ApplicationCategoryId = template.ApplicationCategoryId,
                CreateNewFolder = template.CreateNewFolder,
                DefaultName = template.DefaultName,
                Description = template.Description,
                FullPath = template.FullPath,
                Id = template.Id,
                IsBlankSolution = template.IsBlankSolution,
                IsBreadcrumbTemplate = template.IsBreadcrumbTemplate,
                IsCodeSeparationEnabled = template.IsCodeSeparationEnabled,
                IsDeferredSaveProject = template.IsDeferredSaveProject,
                IsItemTemplate = template.IsItemTemplate,
                IsLocalTemplate = template.IsLocalTemplate,
                IsLocationBrowseButtonEnabled = template.IsLocationBrowseButtonEnabled,
                IsLocationFieldDisabled = template.IsLocationFieldDisabled,
                IsMasterPageEnabled = template.IsMasterPageEnabled,
                IsNameFieldDisabled = template.IsNameFieldDisabled,
                IsProjectTemplate = template.IsProjectTemplate,
                IsSelected = template.IsSelected,
                IsSolutionTemplate = template.IsSolutionTemplate,
                IsTrusted = template.IsTrusted,
                MinFxVersion = template.MinFxVersion,
                MRUPrefix = template.MRUPrefix,
                Name = template.Name,
                NonLocalizedCategoryFullName = template.NonLocalizedCategoryFullName,
                NonLocalizedName = template.NonLocalizedName,
                NonNullName = template.NonNullName,
                Priority = template.Priority,
                ProjectType = template.ProjectType,
                ProvideDefaultName = template.ProvideDefaultName,
                RequiresNewFolder = template.RequiresNewFolder,
                TemplateTags = template.TemplateTags,
                TemplateId = template.TemplateId,
                TemplateType = template.TemplateType,

                MediumThumbnailImageFunc = () => template.MediumThumbnailImage,
                PreviewImageFunc = () => template.PreviewImage,
                SmallThumbnailImageFunc = () => template.SmallThumbnailImage
            };  
        }
    }
}
