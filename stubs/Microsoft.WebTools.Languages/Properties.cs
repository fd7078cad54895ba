// Stand-in for Visual Studio's HTML editor: the package overrides an internal member of the artifact collection, as it
// does with the real editor, so internals are open to it.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DotVVM.Integration.VisualStudio")]
