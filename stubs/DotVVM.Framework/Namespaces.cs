// Stand-in for DotVVM.Framework, written from this project's calls only.
// Namespaces the project imports (using directives) but takes no type from. A namespace exists in an assembly only
// through a type, so each holds one internal placeholder.

namespace DotVVM.Framework.Compilation.Binding { internal static class FrameworkNamespacePlaceholder { } }
namespace DotVVM.Framework.Compilation.Validation { internal static class FrameworkNamespacePlaceholder { } }
namespace DotVVM.Framework.Compilation.Inference { internal static class FrameworkNamespacePlaceholder { } }
namespace DotVVM.Framework.Runtime { internal static class FrameworkNamespacePlaceholder { } }
namespace DotVVM.Framework.Compilation.ControlTree.Validation { internal static class FrameworkNamespacePlaceholder { } }
namespace DotVVM.Framework.Compilation.ControlTree.Validation.ViewModel { internal static class FrameworkNamespacePlaceholder { } }
namespace DotVVM.Framework.Compilation.ControlTree.Basic { internal static class FrameworkNamespacePlaceholder { } }
namespace DotVVM.Framework.Compilation.Attributes { internal static class FrameworkNamespacePlaceholder { } }
namespace DotVVM.Framework.Security { internal static class FrameworkNamespacePlaceholder { } }
namespace DotVVM.Framework.ViewModel.Serialization { internal static class FrameworkNamespacePlaceholder { } }
namespace DotVVM.Framework.ViewModel.Validation { internal static class FrameworkNamespacePlaceholder { } }
