/*
 * Opens a Visual Studio undo context under the caller's name unless one is already open, and
 * closes it on Dispose only if this instance opened it. Nested wraps therefore merge into the
 * outermost context, and closing one never ends someone else's context.
 */
using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public class DteUndoContextWrap : IUndoContext, IDisposable
    {
        private DTE2 dte;

        /// <summary>
        /// DTE is fetched from the global service provider on first use and then cached in the
        /// field.
        /// </summary>
        private DTE2 RawDTE => dte ?? (dte = ServiceProvider.GlobalProvider.GetService(typeof(global::EnvDTE.DTE)).CastTo<DTE2>());

        public string Name { get; }

        public bool IsOpenedHere { get; }

        public DteUndoContextWrap(string name)
        {
            Name = name;
            if (!RawDTE.UndoContext.IsOpen)
            {
                RawDTE.UndoContext.Open(name, false);
                IsOpenedHere = true;
            }
        }

        public void Dispose()
        {
            if (IsOpenedHere)
            {
                RawDTE.UndoContext.Close();
            }
        }
    }
}
