/*
 * A MEF-exported factory that creates a new InvisibleEditorHandler on each GetEditor call. Each
 * handler gets the injected Visual Studio service provider together with the file path and the
 * save and undo flags, passed unchanged.
 */
using DotVVM.Integration.VisualStudio.Internals;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{

    [Export(typeof(IInvisibleEditorProvider))]
    public class InvisibleEditorProvider : IInvisibleEditorProvider
    {
        private readonly SVsServiceProvider serviceProvider;

        [ImportingConstructor]
        public InvisibleEditorProvider(SVsServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public IInvisibleEditor GetEditor(string filePath, bool needsSave, bool needsUndoDisabled)
        {
            return new InvisibleEditorHandler(serviceProvider, filePath, needsSave, needsUndoDisabled);
        }
    }
}
