/*
 * Orders property view models by the start position of their original markup range.
 */
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    public class NewPropertyInfoComparer : IComparer<NewPropertyViewModel>
    {
        public int Compare(NewPropertyViewModel x, NewPropertyViewModel y)
        {
            return x.OriginalRange.StartPosition.CompareTo(y.OriginalRange.StartPosition);
        }
    }
}
