using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using EnvDTE80;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IDteInfoProvider))]
    public partial class DteProjectSystemEventsService : IDteInfoProvider
    {
        /// <summary>
        /// The build events object is kept in a property: the automation model raises events only
        /// while that object is alive.
        /// </summary>
        private void RegisterDteEvents(DTE2 dte)
        {
            DTEBuildEvents = dte.Events.BuildEvents;
            DTEBuildEvents.OnBuildProjConfigDone += DTEBuildEventsOn_OnBuildProjConfigDone;
        }

        public async Task<DteInfo> GetDteInfoAsync()
        {
            var dte = await DteService.GetValueAsync();
            return new DteInfo(dte.Version, dte.LocaleID.ToString(), dte.Edition);
        }
    }
}
