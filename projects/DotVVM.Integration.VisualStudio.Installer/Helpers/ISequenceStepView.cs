/*
 * Lets a step view hold callbacks that are told, through SequenceDirection, how it is being shown
 * or hidden.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
    public interface ISequenceStepView
    {
        Action<SequenceDirection> OnViewDisplaying { get; set; }
        Action<SequenceDirection> OnViewHidding { get; set; }
    }
}
