/*
 * Exported factory that creates a new InvisibleEditorHandler for each request. It passes along the
 * Visual Studio service provider it received by MEF import, together with the caller's file path,
 * save flag and undo flag.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Internals;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;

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
