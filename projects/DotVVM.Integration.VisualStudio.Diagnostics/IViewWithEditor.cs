/*
 * Contract for views that can show a file in an embedded editor.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics
{
    public interface IViewWithEditor
    {
        void ShowFile(string filePath);
    }
}
