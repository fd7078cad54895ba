/*
 * Opens a named DTE undo context only if none is already open, and on Dispose closes it only if
 * this instance opened it. A wrap created inside an open context therefore joins it and leaves
 * closing to the outer owner.
 */
using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using EnvDTE;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public class DteUndoContextWrap : IDisposable, IUndoContext
    {
        private DTE2 dte;

        /// <summary>
        /// The DTE is fetched from the global service provider on first use and then reused.
        /// </summary>
        private DTE2 RawDTE => dte ?? (dte = ServiceProvider.GlobalProvider.GetService(typeof(DTE)).CastTo<DTE2>());

        public string Name { get; }

        public bool IsOpenedHere { get; }

        public DteUndoContextWrap(string name)
        {
            Name = name;
            if (!RawDTE.UndoContext.IsOpen)
            {
                RawDTE.UndoContext.Open(name);
                // Records ownership so that Dispose closes only a context this instance opened.
                IsOpenedHere = true;
            }
        }

        public void Dispose()
        {
            if (IsOpenedHere) RawDTE.UndoContext.Close();
        }
    }
}
