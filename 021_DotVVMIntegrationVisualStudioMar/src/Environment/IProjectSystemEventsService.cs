/*
 * Exposes one event, BuildProjectConfigDone, raised through a standard EventHandler with
 * BuildProjectConfigDoneEventArgs.
 */
using System;
 

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public interface IProjectSystemEventsService
    {
        event EventHandler<BuildProjectConfigDoneEventArgs> BuildProjectConfigDone;
    }
}
