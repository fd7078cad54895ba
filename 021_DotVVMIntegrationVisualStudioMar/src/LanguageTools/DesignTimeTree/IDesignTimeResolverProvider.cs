 

/*
 * Returns a control resolver and a control tree resolver, each looked up by a full file name.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
	public interface IDesignTimeResolverProvider
	{
		DesignTimeControlResolver GetControlResolver(string fullFileName);
		DesignTimeControlTreeResolver GetControlTreeResolver(string fullFileName);
	}
}
