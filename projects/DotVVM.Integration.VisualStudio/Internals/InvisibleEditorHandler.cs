/*
 * Implements IInvisibleEditor on top of Roslyn's project-system InvisibleEditor. It builds that
 * editor through a constructor found by reflection and forwards its text buffer and text lines.
 * Disposing the handler disposes the wrapped editor.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.Internals
{
    public class InvisibleEditorHandler : IInvisibleEditor
    {
        readonly Microsoft.VisualStudio.LanguageServices.Implementation.ProjectSystem.InvisibleEditor _editor;

        public IVsTextLines VsTextLines => _editor.VsTextLines;
        public ITextBuffer TextBuffer => _editor.TextBuffer;

        /// <summary>
        /// Looks up the public constructor taking (IServiceProvider, string, IVsHierarchy, bool,
        /// bool) and invokes it. The hierarchy argument is null, and the two flags are passed in
        /// their given order.
        /// </summary>
        public InvisibleEditorHandler(IServiceProvider serviceProvider, string filePath, bool needsSave, bool needsUndoDisabled)
        {
            var ctor = typeof(Microsoft.VisualStudio.LanguageServices.Implementation.ProjectSystem.InvisibleEditor).GetConstructor(new[]{
                typeof(IServiceProvider),
                typeof(string),
                typeof(IVsHierarchy),
                typeof(bool),
                typeof(bool)
            });
            var parameters = new object[]{
                serviceProvider, filePath, null,
                needsSave, needsUndoDisabled
            };

            _editor = (Microsoft.VisualStudio.LanguageServices.Implementation.ProjectSystem.InvisibleEditor)ctor.Invoke(parameters);
        }

        public void Dispose()
        {
            // The null check matters only if the constructor call above has failed to assign the
            // field.
            _editor?.Dispose();
        }
    }
}
