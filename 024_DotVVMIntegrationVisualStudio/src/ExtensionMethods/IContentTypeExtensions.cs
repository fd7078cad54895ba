/*
 * Compares a content type's name with a string by exact, case-sensitive equality; base types are
 * not checked.
 */
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class IContentTypeExtensions
	{
		public static bool Is(this IContentType contentType, string type)
		{
			return contentType.TypeName == type;
		}
	}
}
