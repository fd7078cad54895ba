// Stand-in shapes of further WPF types the Visual Studio SDK names in signatures (no behaviour).
namespace System.Windows { public class ResourceDictionary { } }
