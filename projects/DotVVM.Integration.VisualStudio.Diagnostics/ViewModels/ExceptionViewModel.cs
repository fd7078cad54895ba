namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels
{
    using System.IO;
    using System.Threading.Tasks;
    using DotVVM.Integration.VisualStudio.Diagnostics.Storage;

    /// <summary>
    /// Backs the exception tab: the exception text is written to a temporary file that the
    /// embedded editor shows, the same way ViewModelInfoViewModel shows its JSON.
    /// </summary>
    public class ExceptionViewModel : BaseViewModel
    {
        private readonly ITemporaryStorage storage;

        private IViewWithEditor editorView;
        private string exceptionText;

        public ExceptionViewModel(ITemporaryStorage storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// Setting the view after the file exists shows that file at once.
        /// </summary>
        public IViewWithEditor EditorView
        {
            get
            {
                return editorView;
            }

            set
            {
                editorView = value;

                if (FilePath != null)
                {
                    EditorView?.ShowFile(FilePath);
                }
            }
        }

        public string FilePath { get; private set; }

        public bool HasException => !string.IsNullOrEmpty(ExceptionText);

        public string ExceptionText
        {
            get
            {
                return exceptionText;
            }

            private set
            {
                if (exceptionText == value)
                    return;

                exceptionText = value;
                NotifyPropertyChanged("ExceptionText");
                NotifyPropertyChanged("HasException");
            }
        }

        public async Task SetExceptionText(string value)
        {
            ExceptionText = value;
            FilePath = Path.GetTempFileName() + ".txt";
            await storage.SaveAsync(FilePath, value);
            EditorView?.ShowFile(FilePath);
        }
    }
}
