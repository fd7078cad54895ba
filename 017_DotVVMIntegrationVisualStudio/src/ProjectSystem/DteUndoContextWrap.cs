/*
 * Opens a Visual Studio undo context on construction unless one is already open. It closes the
 * context in Dispose only if this instance opened it, so nested wrappers group their edits under
 * the outermost one.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public class DteUndoContextWrap : IUndoContext
    {
        public string Name { get; }

        public bool IsOpenedHere { get; }

        private DTE2? dte;

        /// <summary>
        /// The DTE object is fetched from the global service provider on first use and cached in
        /// the dte field.
        /// </summary>
        private DTE2? RawDTE => dte ?? (dte = ServiceProvider.GlobalProvider.GetService(typeof(EnvDTE.DTE)).CastTo<DTE2>());

        public DteUndoContextWrap(string name)
        {
            Name = name;
            if (!RawDTE!.UndoContext.IsOpen)
            {
                RawDTE.UndoContext.Open(name, false);
                IsOpenedHere = true;
            }
        }

        public void Dispose()
        {
            if (IsOpenedHere)
            {
                RawDTE!.UndoContext.Close();
            }
        }
    }
}
