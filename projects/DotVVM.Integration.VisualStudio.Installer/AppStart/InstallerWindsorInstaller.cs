/*
 * Registers the installer application's components with a Castle Windsor container, choosing a
 * lifestyle for each group. The window manager, the listed view models, the installation provider,
 * the web API provider and both configurations are singletons, so every resolve shares one
 * instance and its state. Types in the Views and Commands namespaces under App's namespace are
 * transient and built fresh on each resolve.
 */
using System.Linq;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Installer.Providers;
using DotVVM.Integration.VisualStudio.Installer.ViewModels;
using DotVVM.Integration.VisualStudio.Installer.ViewModels.Popups;
using Caliburn.Micro;


namespace DotVVM.Integration.VisualStudio.Installer.AppStart
{
    public class InstallerWindsorInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {

            container.Register(
                Component.For<IWindowManager, WindowManager>().LifestyleSingleton());

            // Matches by namespace prefix, so types in nested namespaces such as Views.Popups are
            // included, and so is a namespace merely starting with "Views", such as ViewsX.
            container.Register(
                Classes.FromThisAssembly().Where(w => w.Namespace.StartsWith(typeof(App).Namespace + ".Views")).LifestyleTransient()
            );

            container.Register(
                Component.For<MainViewModel>().LifestyleSingleton(),
                Component.For<ConfigurationViewModel>().LifestyleSingleton(),
                Component.For<InstalledProgramRequirementsViewModel>().LifestyleSingleton(),
                Component.For<BlockingProcessesViewModel>().LifestyleSingleton(),
                Component.For<LoadingViewModel>().LifestyleSingleton(),
                Component.For<FinishedViewModel>().LifestyleSingleton(),
                Component.For<FailedInfoViewModel>().LifestyleSingleton()
            );


            container.Register(
                Classes.FromThisAssembly().Where(w => w.Namespace.StartsWith(typeof(App).Namespace + ".Commands")).LifestyleTransient()
            );

            // Resolving IVisualStudioInstallationProvider yields the aggregate implementation.
            // WebApiProvider is registered only under its own class.
            container.Register(
                Component.For<IVisualStudioInstallationProvider>().ImplementedBy<AggregateVisualStudioInstallationProvider>().LifestyleSingleton(),
                Component.For<WebApiProvider>().LifestyleSingleton()
                );

            container.Register(
                Component.For<EnvironmentConfiguration>().LifestyleSingleton(),
                Component.For<AppConfiguration>().LifestyleSingleton()
            );
        }
    }
}
