// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
// The project imports these namespaces without using a type from them; an (internal) type keeps
// each namespace present in the assembly so that the using directives compile.
namespace DotVVM.Framework.Compilation.Parser.Dothtml
{
    internal static class ParserNamespaceMarker { }
}

namespace DotVVM.Framework.Compilation.Parser.Dothtml.Directives
{
    internal static class ParserNamespaceMarker { }
}

namespace DotVVM.Framework.Compilation.Parser.Markup.Parser
{
    internal static class ParserNamespaceMarker { }
}

namespace DotVVM.Framework.Compilation.Parser.Binding.Directives
{
    internal static class ParserNamespaceMarker { }
}
