/*
 * A MEF-exported factory that gives a new InvisibleEditorHandler to each caller, passing on the
 * injected Visual Studio service provider, the file path and the save and undo flags.
 */
using DotVVM.Integration.VisualStudio.Internals;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel.Composition;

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

        /// <summary>
        /// Each call creates a fresh handler, and nothing is cached between calls.
        /// </summary>
        public IInvisibleEditor GetEditor(string filePath, bool needsSave, bool needsUndoDisabled)
            => new InvisibleEditorHandler(serviceProvider, filePath, needsSave, needsUndoDisabled);
        
    }
}
