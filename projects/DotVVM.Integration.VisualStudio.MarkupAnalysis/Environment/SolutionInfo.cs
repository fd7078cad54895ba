/*
 * Immutable wrapper around a solution's full name, set once by the constructor.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public struct SolutionInfo
    {
        public SolutionInfo(string fullName)
        {
            FullName = fullName;
        }
        public string FullName { get; }
    }
}
