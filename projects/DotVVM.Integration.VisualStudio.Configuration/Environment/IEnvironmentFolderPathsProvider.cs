/*
 * Declares a lookup from a System.Environment.SpecialFolder value to a folder path string.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{
    public interface IEnvironmentFolderPathsProvider
    {
        string GetFolderPath(System.Environment.SpecialFolder specialFolder);
    }
}
