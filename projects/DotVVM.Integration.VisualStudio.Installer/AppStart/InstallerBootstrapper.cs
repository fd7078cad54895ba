/*
 * Caliburn.Micro bootstrapper for the installer application. It builds a Castle Windsor container,
 * with typed factories and the installer's registrations, and answers Caliburn's service lookups
 * and property injection from it. It shows MainViewModel as the root view on startup. Any
 * unhandled dispatcher exception is logged, then the application shuts down.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using DotVVM.Integration.VisualStudio.Installer.Logging;
using DotVVM.Integration.VisualStudio.Installer.ViewModels;
using IContainer = Castle.Windsor.IWindsorContainer;

namespace DotVVM.Integration.VisualStudio.Installer.AppStart
{
    public class InstallerBootstrapper : BootstrapperBase
    {
        private IContainer container;

        /// <summary>
        /// Guards Configure so the container is built once, whichever path reaches it first.
        /// </summary>
        private bool configured;

        /// <summary>
        /// Passing true tells Caliburn.Micro to hook into the WPF Application's startup and
        /// exception events.
        /// </summary>
        public InstallerBootstrapper() : base(true)
        {
            Initialize();
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            if (!configured)
                Configure();
            DisplayRootViewFor<MainViewModel>();
        }

        protected override void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Passes the exception, its HResult and its message to diagnostics. The last two
            // arguments are null.
            Diagnostics.TrackException(e.Exception, e.Exception.HResult, e.Exception.Message, null, null);
            // The exception is marked handled so WPF does not crash the process. Shutdown is then
            // requested explicitly.
            e.Handled = true;
            App.Current.Shutdown();
        }

        protected override void Configure()
        {
            if (configured)
                return;

            container = new WindsorContainer();
            container.AddFacility<TypedFactoryFacility>();
            container.Install(new[] { new InstallerWindsorInstaller() });
            configured = true;
        }

        protected override IEnumerable<object> GetAllInstances(System.Type service)
        {
            return container.ResolveAll(service).Cast<object>();
        }

        protected override object GetInstance(System.Type service, string key)
        {
            // The key is ignored, so resolution is by service type only.
            return container.Resolve(service);
        }

        protected override void BuildUp(object instance)
        {
            var actualInstance = instance;
            // Only readable and writable properties that are still null are filled from the
            // container. Values already set are left as they are.
            foreach (var property in actualInstance.GetType().GetProperties()
                .Where(w => w.CanRead && w.CanWrite && w.GetValue(actualInstance) == null))
                property.SetValue(actualInstance, container.Resolve(property.PropertyType));

            base.BuildUp(actualInstance);
        }
    }
}
