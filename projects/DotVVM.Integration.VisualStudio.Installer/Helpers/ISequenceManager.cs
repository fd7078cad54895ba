/*
 * Steps through a sequence of views; the generic variant also shows and closes a special view
 * chosen by TSpecialView.
 */
namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
    public interface ISequenceManager
    {
        void ShowNextView();
        void ShowPreviousView();
    }

    public interface ISequenceManager<TSpecialView>
    {
        void ShowNextView();
        void ShowPreviousView();
        void ShowSpecialView(TSpecialView view);
        void CloseSpecialView();
    }
}
