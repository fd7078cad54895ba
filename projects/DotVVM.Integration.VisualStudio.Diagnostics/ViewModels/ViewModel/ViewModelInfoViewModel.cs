/*
 * Backs the view-model inspector. SetViewModelJson stores the JSON, parses it into a ViewModelInfo
 * tree, saves it to a temporary file through ITemporaryStorage and shows that file in the attached
 * editor view. Search text and the options toggle are forwarded to the current tree, and the
 * expand and collapse commands walk its top-level properties.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel
{
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using DotVVM.Integration.VisualStudio.Diagnostics.Commands;
    using DotVVM.Integration.VisualStudio.Diagnostics.Storage;

    public class ViewModelInfoViewModel : BaseViewModel
    {
        private readonly ITemporaryStorage storage;

        private IViewWithEditor editorView;
        private string searchText;
        private bool showOptionsNodes;
        private ViewModelInfo viewModelInfo;
        private string viewModelJson;

        public ViewModelInfoViewModel(ITemporaryStorage storage)
        {
            ExpandCommand = new RelayCommand(ExpandAll);
            CollapseCommand = new RelayCommand(CollapseAll);

            this.storage = storage;
        }

        public ICommand CollapseCommand { get; }

        public IViewWithEditor EditorView
        {
            get
            {
                return editorView;
            }

            set
            {
                // Showing an existing file on assignment lets the editor view and the JSON arrive
                // in either order; a view set before any JSON waits for SetViewModelJson.
                editorView = value;

                if (JsonFilePath != null)
                {
                    EditorView?.ShowFile(JsonFilePath);
                }
            }
        }

        public ICommand ExpandCommand { get; }

        public string JsonFilePath { get; private set; }

        public string SearchText
        {
            get
            {
                return searchText;
            }

            set
            {
                if (searchText == value)
                    return;

                searchText = value;
                // Search runs before the change notification so bound views see already filtered
                // nodes; before any JSON is loaded it does nothing.
                PerformSearch();

                NotifyPropertyChanged("SearchText");
            }
        }

        public bool ShowOptionsNodes
        {
            get
            {
                return showOptionsNodes;
            }

            set
            {
                if (showOptionsNodes == value)
                    return;

                showOptionsNodes = value;
                // Toggling before any JSON is loaded only stores the flag.
                if (value)
                {
                    ViewModelInfo?.ShowOptions();
                }
                else
                {
                    ViewModelInfo?.HideOptions();
                }

                NotifyPropertyChanged("ShowOptionsNodes");
            }
        }

        public ViewModelInfo ViewModelInfo
        {
            get
            {
                return viewModelInfo;
            }

            set
            {
                if (viewModelInfo == value)
                    return;

                viewModelInfo = value;
                NotifyPropertyChanged("ViewModelInfo");
            }
        }

        public string ViewModelJson
        {
            get
            {
                return viewModelJson;
            }

            set
            {
                if (viewModelJson == value)
                    return;

                viewModelJson = value;
                NotifyPropertyChanged("ViewModelJson");
            }
        }

        /// <summary>
        /// ViewModelJson is set first because parsing and saving both read it. If parsing throws,
        /// the new text is kept but the old tree stays and nothing is saved or shown.
        /// </summary>
        public async Task SetViewModelJson(string value)
        {
            ViewModelJson = value;
            ParseViewModelJson();
            await SaveJsonToTempFile();
            // Shown only after the save finishes, so the editor does not open a file that is still
            // being written.
            EditorView?.ShowFile(JsonFilePath);
        }

        public void PerformSearch()
        {
            viewModelInfo?.Search(SearchText);
        }

        /// <summary>
        /// Needs a loaded tree: viewModelInfo is null until SetViewModelJson runs, and this loop
        /// dereferences it directly. Only top-level properties are called; any deeper effect
        /// depends on their own Expand and Collapse.
        /// </summary>
        private void CollapseAll()
        {
            foreach (var child in viewModelInfo.Properties)
            {
                child.Collapse();
            }
        }

        private void ExpandAll()
        {
            foreach (var child in viewModelInfo.Properties)
            {
                child.Expand();
            }
        }

        private void ParseViewModelJson()
        {
            var parser = new ViewModelInfoParser();
            ViewModelInfo = parser.ParseInfo(ViewModelJson);
        }

        private async Task SaveJsonToTempFile()
        {
            // Path.GetTempFileName creates a unique file and returns its path; appending ".json"
            // gives a distinct name such as tmp1A2B.tmp.json, so each call writes a new file, all
            // tracked by the storage until it deletes them.
            JsonFilePath = Path.GetTempFileName() + ".json";
            await storage.SaveAsync(JsonFilePath, ViewModelJson);
        }
    }
}
