/*
 * Exposes one event, BuildProjectConfigDone, with its own event-args type.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public interface IProjectSystemEventsService
    {
        event EventHandler<BuildProjectConfigDoneEventArgs> BuildProjectConfigDone;
    }
}
