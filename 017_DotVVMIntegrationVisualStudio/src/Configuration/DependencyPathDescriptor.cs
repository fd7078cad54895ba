/*
 * Plain data holder describing a dependency: its name, version, lib path and candidate package
 * paths.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    class DependencyPathDescriptor
    {
        public string[] PossiblePackagePaths { get; set; }

        public string LibPath { get; set; }

        public string Name { get; set; }
        public string Version { get; set; }
    }
}
