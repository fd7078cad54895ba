// The example host: plays Visual Studio's part for the package and no more. It reads the VSIX manifest for the
// assemblies whose MEF parts the editor composes, composes them with Visual Studio's MEF engine together with the
// editor stand-ins (stubs/), registers the content types the parts define, hands in the services a package gets
// from the shell (component model, menu command service, the service providers), and opens a web project folder
// into the stand-in VisualStudioWorkspace and its files into the stand-in editor (the opened file becomes the active
// document).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Composition;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Implementation;
using Microsoft.VisualStudio.Threading;
using Microsoft.VisualStudio.Utilities;
using ExportProvider = Microsoft.VisualStudio.Composition.ExportProvider;
using MefV1 = System.ComponentModel.Composition.Hosting;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed class VisualStudioHost : IDisposable
    {
        /// <summary>Assemblies of Visual Studio's own editor that the stand-ins replace; their parts are composed too.</summary>
        private static readonly string[] EditorStandInAssemblies =
        {
            "Microsoft.VisualStudio.Text.Implementation",
            "Microsoft.WebTools.Languages",
            "Microsoft.VisualStudio.LanguageServices",
            "Microsoft.CodeAnalysis.EditorFeatures.StandIn",
        };

        /// <summary>Content types of Visual Studio's editors that the package's definitions build on.</summary>
        private static readonly (string Name, string Base)[] EditorContentTypes =
        {
            ("htmlx", "code"), ("HTMLXProjection", "projection"), ("CSharp", "code"), ("css", "code"), ("JavaScript", "code"),
        };

        private VisualStudioHost(ExportProvider exportProvider, IReadOnlyList<string> compositionErrors)
        {
            ExportProvider = exportProvider;
            CompositionErrors = compositionErrors;
            ComponentModel = new HostComponentModel(exportProvider);
            Services.Add(typeof(SComponentModel), ComponentModel);
            Services.Add(typeof(IComponentModel), ComponentModel);
            Services.Add(typeof(System.ComponentModel.Design.IMenuCommandService), MenuCommandService);
            Services.Add(typeof(OleMenuCommandService), MenuCommandService);
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Interop.SVsSolution), Solution);
            Services.Add(typeof(EnvDTE.IVsExtensibility), new HostExtensibility());
            Services.Add(typeof(EnvDTE.DTE), Dte);
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Interop.SDTE), Dte);
            Services.Add(typeof(Microsoft.VisualStudio.TextManager.Interop.SVsTextManager), new HostTextManager(Dte));
            Dte.Host = this;
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Interop.SVsActivityLog), ActivityLog);
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Interop.SVsShellMonitorSelection), Selection);
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Interop.SVsShell), new HostShell(InfoBars));
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Interop.SVsObjectManager), ObjectManager);
            FindSymbolResults = new HostFindSymbol(ObjectManager);
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Interop.SVsObjectSearch), FindSymbolResults);
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Interop.SVsInfoBarUIFactory), InfoBars);
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Interop.SVsTaskList), TaskList);
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Interop.SVsErrorList), TaskList);
            Services.Add(typeof(Microsoft.VisualStudio.Shell.Internal.ToastNotifications.SVsToastService), Toasts);
            exportProvider.GetExportedValue<HostServiceProvider>().Services = Services;
            AsyncGlobalProvider.Services = Services;
            // What Visual Studio does when it sites the first package: the shell's service provider becomes the global one.
            ServiceProvider.CreateFromSetSite(new HostOleServiceProvider(Services));

            // The HTML editor stand-in reads the composition and the content types through its own entry points.
            Microsoft.WebTools.Languages.Shared.Editor.Host.WebEditor.ExportProvider = exportProvider.AsExportProvider();
            Microsoft.WebTools.Languages.Shared.Editor.Host.WebEditor.CompositionService = exportProvider.GetExportedValue<ICompositionService>();
            ContentTypes = (ContentTypeRegistry)exportProvider.GetExportedValue<IContentTypeRegistryService>();
            Microsoft.WebTools.Languages.Html.Editor.ContentType.ContentTypeManager.ContentTypeRegistryService = ContentTypes;
            RegisterContentTypes();
            Microsoft.WebTools.Languages.Html.Editor.ContentType.Handlers.HtmlContentTypeHandler.LanguageBlockHandlerProviders =
                exportProvider.GetExportedValues<Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Def.ILanguageBlockHandlerProvider>().ToList();
            Workspace = exportProvider.GetExportedValue<VisualStudioWorkspace>();
        }

        public ExportProvider ExportProvider { get; }

        /// <summary>Parts the composition rejected, with the reason (Visual Studio leaves them out the same way).</summary>
        public IReadOnlyList<string> CompositionErrors { get; }

        public IComponentModel ComponentModel { get; }

        /// <summary>The shell services by service type (what Package.GetService and SVsServiceProvider answer).</summary>
        public Dictionary<Type, object> Services { get; } = new Dictionary<Type, object>();

        /// <summary>The menu command service the package's command handlers are set up on.</summary>
        public OleMenuCommandService MenuCommandService { get; } = new OleMenuCommandService(new EmptyServiceProvider());

        public ContentTypeRegistry ContentTypes { get; }

        /// <summary>The shell's activity log.</summary>
        public HostActivityLog ActivityLog { get; } = new HostActivityLog();

        /// <summary>The info bars the package showed (the main window's info-bar host).</summary>
        public HostInfoBars InfoBars { get; } = new HostInfoBars();

        /// <summary>The toasts the package showed (the toast service).</summary>
        public Microsoft.VisualStudio.Shell.Internal.ToastNotifications.ToastService Toasts { get; } = new Microsoft.VisualStudio.Shell.Internal.ToastNotifications.ToastService();

        /// <summary>The Error List (its task list).</summary>
        public HostTaskList TaskList { get; } = new HostTaskList();

        /// <summary>The shell's automation object (what ServiceProvider.GlobalProvider answers for DTE).</summary>
        public HostDte Dte { get; } = new HostDte();

        /// <summary>The solution the web project folders open into.</summary>
        public HostSolution Solution { get; } = new HostSolution();

        public VisualStudioWorkspace Workspace { get; }

        /// <summary>The package's UI-testing server (listening on localhost:64023 while the host runs).</summary>
        public DotVVM.Integration.VisualStudio.Testing.DotvvmTestingServer TestingServer { get; private set; }

        /// <summary>The shell's selection monitor (which document window is active).</summary>
        public HostMonitorSelection Selection { get; } = new HostMonitorSelection();

        public HostObjectManager ObjectManager { get; } = new HostObjectManager();

        /// <summary>The Find Symbol Results window (the lines of the last search).</summary>
        public HostFindSymbol FindSymbolResults { get; }

        /// <summary>Opens a file as a user does: through the shell (DTE.OpenFile), as the active document.</summary>
        public OpenDocument OpenFile(string filePath)
        {
            Dte.OpenFile(null, filePath);
            return Dte.ActiveView;
        }

        /// <summary>The folder the package assembly, its manifest and command table were loaded from.</summary>
        public static string PackageFolder => Path.GetDirectoryName(new Uri(typeof(DotvvmPackage).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// Runs the work on the calling thread as Visual Studio's main (UI) thread: the one JoinableTaskContext that
        /// Visual Studio gives every package (ThreadHelper reads it, and the UI dispatcher, from the shell) is created
        /// over this thread; the global async service provider answers with the host's services.
        /// </summary>
        public static T RunOnMainThread<T>(Func<Task<T>> work)
        {
            if (mainThreadContext == null)
            {
                mainThreadContext = new HostJoinableTaskContext(System.Threading.Thread.CurrentThread, MainThread);
                typeof(ThreadHelper).GetField("_joinableTaskContextCache", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, mainThreadContext);
                typeof(ThreadHelper).GetField("uiThreadDispatcher", BindingFlags.Static | BindingFlags.NonPublic)
                    .SetValue(null, System.Windows.Threading.Dispatcher.CurrentDispatcher);
                typeof(AsyncServiceProvider).GetField("globalProvider", BindingFlags.Static | BindingFlags.NonPublic)
                    .SetValue(null, AsyncGlobalProvider.Instance);
            }
            // The main thread's message loop: it runs what is posted to it until the work is done.
            System.Threading.SynchronizationContext.SetSynchronizationContext(MainThread);
            var task = new JoinableTaskFactory(mainThreadContext).RunAsync(work);
            var queue = MainThread.Queue;
            while (!task.IsCompleted)
            {
                if (queue.TryTake(out var item, 50))
                    item();
            }
            return task.Task.GetAwaiter().GetResult();
        }

        private static HostJoinableTaskContext mainThreadContext;

        /// <summary>Waits (bounded) on the main thread until the work the package started on its factory has ended.</summary>
        public static void LetBackgroundWorkEnd(TimeSpan timeout)
        {
            using (var cancel = new System.Threading.CancellationTokenSource(timeout))
                RunOnMainThread(async () => { try { await mainThreadContext.Started.JoinTillEmptyAsync(cancel.Token); } catch (OperationCanceledException) { } return true; });
        }

        /// <summary>
        /// The main thread's context: the factory it gives the package (ThreadHelper.JoinableTaskFactory) keeps the tasks
        /// started on it while they run; the host's own work runs on a factory of its own.
        /// </summary>
        private sealed class HostJoinableTaskContext : JoinableTaskContext
        {
            public HostJoinableTaskContext(System.Threading.Thread mainThread, System.Threading.SynchronizationContext context) : base(mainThread, context)
                => Started = CreateCollection();

            public JoinableTaskCollection Started { get; }

            protected override JoinableTaskFactory CreateDefaultFactory() => CreateFactory(Started);
        }

        private static readonly MainThreadSynchronizationContext MainThread = new MainThreadSynchronizationContext();

        public static async Task<VisualStudioHost> StartAsync()
        {
            var assemblies = ReadManifestMefComponents()
                .Concat(EditorStandInAssemblies)
                .Select(name => Assembly.Load(new AssemblyName(name)))
                .Concat(new[] { typeof(VisualStudioHost).Assembly })
                .Distinct()
                .ToList();

            var resolver = Resolver.DefaultInstance;
            var discovery = PartDiscovery.Combine(resolver, new AttributedPartDiscoveryV1(resolver), new AttributedPartDiscovery(resolver, isNonPublicSupported: true));
            var parts = await discovery.CreatePartsAsync(assemblies);
            var catalog = ComposableCatalog.Create(resolver).AddParts(parts).WithCompositionService();
            var configuration = CompositionConfiguration.Create(catalog);
            var errors = parts.DiscoveryErrors.Select(e => e.Message)
                .Concat(configuration.CompositionErrors.SelectMany(level => level).Select(e => e.Message))
                .ToList();
            var exportProvider = configuration.CreateExportProviderFactory().CreateExportProvider();
            var host = new VisualStudioHost(exportProvider, errors);
            // What the package does when it loads: its services start and the project system follows the solution events.
            host.TestingServer = DotvvmPackage.StartServices(host.Dte, host.ComponentModel);
            await host.Get<DotVVM.Integration.VisualStudio.VSShared.ProjectSystem.ISolutionEventsHandler>().RegisterEvents(AsyncGlobalProvider.Instance);
            // Its caches of the solution's items and of the active document follow those events from the start.
            host.Get<DotVVM.Integration.VisualStudio.ProjectSystem.IProjectSystemInfoSource>();
            // What it offers first: the LibraryManager service (Find Symbol Results lists through it), made as the
            // package makes it and registered with the object manager.
            var libraryManager = await DotVVM.Integration.VisualStudio.FindResults.LibraryManager.GetLibraryManagerAsync(AsyncGlobalProvider.Instance);
            host.ObjectManager.RegisterSimpleLibrary(libraryManager, out _);
            host.Services.Add(typeof(DotVVM.Integration.VisualStudio.FindResults.LibraryManager), libraryManager);
            return host;
        }

        /// <summary>The assemblies the manifest lists as MEF components (the package itself for %CurrentProject%).</summary>
        public static IEnumerable<string> ReadManifestMefComponents()
        {
            var manifest = XDocument.Load(Path.Combine(PackageFolder, "source.extension.vsixmanifest"));
            XNamespace vsx = "http://schemas.microsoft.com/developer/vsx-schema/2011";
            XNamespace d = "http://schemas.microsoft.com/developer/vsx-schema-design/2011";
            return manifest.Descendants(vsx + "Asset")
                .Where(a => (string)a.Attribute("Type") == "Microsoft.VisualStudio.MefComponent")
                .Select(a => (string)a.Attribute(d + "ProjectName"))
                .Select(name => name == "%CurrentProject%" ? typeof(DotvvmPackage).Assembly.GetName().Name : name)
                .ToList();
        }

        /// <summary>Adds each exported ContentTypeDefinition (bases first) and each file extension mapping.</summary>
        private void RegisterContentTypes()
        {
            foreach (var (name, baseType) in EditorContentTypes)
                ContentTypes.GetOrAddContentType(name, baseType);

            var definitions = ExportProvider.GetExports<ContentTypeDefinition, IDictionary<string, object>>()
                .Select(e => (Name: (string)e.Metadata["Name"], Bases: Jobs.Strings(e.Metadata, "BaseDefinition")))
                .ToList();
            for (var pass = 0; pass < definitions.Count && definitions.Any(); pass++)
            {
                foreach (var definition in definitions.Where(t => t.Bases.All(b => ContentTypes.GetContentType(b) != null)).ToList())
                {
                    ContentTypes.GetOrAddContentType(definition.Name, definition.Bases);
                    definitions.Remove(definition);
                }
            }

            var fileExtensions = Get<IFileExtensionRegistryService>();
            foreach (var mapping in ExportProvider.GetExports<FileExtensionToContentTypeDefinition, IDictionary<string, object>>())
            {
                foreach (var contentType in Jobs.Strings(mapping.Metadata, "ContentTypes"))
                    fileExtensions.AddFileExtension((string)mapping.Metadata["FileExtension"], ContentTypes.GetContentType(contentType));
            }
            // Visual Studio's C# editor's own mapping.
            fileExtensions.AddFileExtension(".cs", ContentTypes.GetContentType("CSharp"));
        }

        /// <summary>The content type of a file, by its extension (as the editor picks it when opening the file).</summary>
        public IContentType GetContentTypeOfFile(string path)
        {
            var contentType = Get<IFileExtensionRegistryService>().GetContentTypeForExtension(Path.GetExtension(path));
            return contentType == ContentTypes.UnknownContentType ? ContentTypes.GetContentType("text") : contentType;
        }

        public T Get<T>() where T : class => ExportProvider.GetExportedValue<T>();

        /// <summary>The exports of a contract declared for the content type (or one of its bases).</summary>
        public IEnumerable<T> GetForContentType<T>(IContentType contentType)
            => ForContentType(ExportProvider.GetExports<T, IDictionary<string, object>>(), contentType).Select(e => e.Value);

        /// <summary>The exports among these declared for the content type (or one of its bases).</summary>
        internal static IEnumerable<Lazy<T, IDictionary<string, object>>> ForContentType<T>(IEnumerable<Lazy<T, IDictionary<string, object>>> exports, IContentType contentType)
            => exports.Where(e => Jobs.Strings(e.Metadata, "ContentTypes").Any(contentType.IsOfType));

        public void Dispose() => ExportProvider.Dispose();

        private sealed class EmptyServiceProvider : IServiceProvider
        {
            public object GetService(Type serviceType) => null;
        }
    }

    /// <summary>The shell's component model over the composition (what SComponentModel answers in Visual Studio).</summary>
    public sealed class HostComponentModel : IComponentModel
    {
        private readonly ExportProvider exportProvider;

        public HostComponentModel(ExportProvider exportProvider)
        {
            this.exportProvider = exportProvider;
            DefaultExportProvider = exportProvider.AsExportProvider();
            DefaultCompositionService = exportProvider.GetExportedValue<ICompositionService>();
        }

        public ComposablePartCatalog DefaultCatalog => throw new NotSupportedException("The composition has no MEF v1 catalog.");
        public MefV1.ExportProvider DefaultExportProvider { get; }
        public ICompositionService DefaultCompositionService { get; }
        public ComposablePartCatalog GetCatalog(string catalogName) => throw new NotSupportedException("The composition has no MEF v1 catalog.");
        public IEnumerable<T> GetExtensions<T>() where T : class => exportProvider.GetExportedValues<T>();
        public T GetService<T>() where T : class => exportProvider.GetExportedValue<T>();
    }

    /// <summary>SVsServiceProvider as the editor parts import it: the shell services the host offers.</summary>
    [Export(typeof(SVsServiceProvider))]
    [Export(typeof(HostServiceProvider))]
    public sealed class HostServiceProvider : SVsServiceProvider
    {
        public Dictionary<Type, object> Services { get; set; } = new Dictionary<Type, object>();

        public object GetService(Type serviceType) => Services.TryGetValue(serviceType, out var service) ? service : null;
    }

    /// <summary>
    /// The shell's COM service provider over the same services (what Visual Studio sites a package with, and what
    /// ServiceProvider.GlobalProvider asks): a service is found by its GUID and handed out as a COM pointer.
    /// </summary>
    public sealed class HostOleServiceProvider : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
    {
        private readonly Dictionary<Type, object> services;

        public HostOleServiceProvider(Dictionary<Type, object> services) { this.services = services; }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            var id = guidService;
            var service = services.FirstOrDefault(s => s.Key.GUID == id).Value;
            ppvObject = IntPtr.Zero;
            if (service == null)
                return Microsoft.VisualStudio.VSConstants.E_NOINTERFACE;
            var unknown = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(service);
            try
            {
                return System.Runtime.InteropServices.Marshal.QueryInterface(unknown, ref riid, out ppvObject);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.Release(unknown);
            }
        }
    }

    /// <summary>The global async service provider (AsyncServiceProvider.GlobalProvider) over the same services.</summary>
    public sealed class AsyncGlobalProvider : Microsoft.VisualStudio.Shell.IAsyncServiceProvider
    {
        public static readonly AsyncGlobalProvider Instance = new AsyncGlobalProvider();

        public static Dictionary<Type, object> Services { get; set; } = new Dictionary<Type, object>();

        public Task<object> GetServiceAsync(Type serviceType)
            => Task.FromResult(Services.TryGetValue(serviceType, out var service) ? service : null);
    }

    /// <summary>The main thread's synchronization context: what is posted to it waits for the main thread's loop.</summary>
    internal sealed class MainThreadSynchronizationContext : System.Threading.SynchronizationContext
    {
        public System.Collections.Concurrent.BlockingCollection<Action> Queue { get; } = new System.Collections.Concurrent.BlockingCollection<Action>();

        public override void Post(System.Threading.SendOrPostCallback d, object state) => Queue.Add(() => d(state));

        public override System.Threading.SynchronizationContext CreateCopy() => this;
    }
}
