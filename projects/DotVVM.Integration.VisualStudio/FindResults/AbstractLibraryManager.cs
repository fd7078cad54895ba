using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.FindResults
{
    /// <summary>
    /// Base of a simple object-manager library: the library GUID is the [Guid] of the derived
    /// class, and the list, category and update queries go to the abstract members. Browse
    /// containers, persistence and navigation-info creation are not supported.
    /// </summary>
    public abstract class AbstractLibraryManager : IVsSimpleLibrary2
    {
        protected IVsShell VsShell { get; }

        public Guid LibraryGuid { get; }

        protected AbstractLibraryManager(IVsShell vsShell)
        {
            VsShell = vsShell;
            LibraryGuid = GetType().GUID;
        }

        public abstract uint GetLibraryFlags();

        protected abstract uint GetSupportedCategoryFields(uint category);

        protected abstract IVsSimpleObjectList2 GetList(uint listType, uint flags, VSOBSEARCHCRITERIA2[] pobSrch);

        protected abstract uint GetUpdateCounter();

        int IVsSimpleLibrary2.AddBrowseContainer(VSCOMPONENTSELECTORDATA[] pcdComponent, ref uint pgrfOptions, out string pbstrComponentAdded)
        {
            pbstrComponentAdded = null;
            return VSConstants.E_NOTIMPL;
        }

        int IVsSimpleLibrary2.CreateNavInfo(SYMBOL_DESCRIPTION_NODE[] rgSymbolNodes, uint ulcNodes, out IVsNavInfo ppNavInfo)
        {
            ppNavInfo = null;
            return VSConstants.E_NOTIMPL;
        }

        int IVsSimpleLibrary2.GetBrowseContainersForHierarchy(IVsHierarchy pHierarchy, uint celt, VSBROWSECONTAINER[] rgBrowseContainers, uint[] pcActual)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsSimpleLibrary2.GetGuid(out Guid pguidLib)
        {
            pguidLib = LibraryGuid;
            return VSConstants.S_OK;
        }

        int IVsSimpleLibrary2.GetLibFlags2(out uint pgrfFlags)
        {
            pgrfFlags = GetLibraryFlags();
            return VSConstants.S_OK;
        }

        int IVsSimpleLibrary2.GetList2(uint ListType, uint flags, VSOBSEARCHCRITERIA2[] pobSrch, out IVsSimpleObjectList2 ppIVsSimpleObjectList2)
        {
            ppIVsSimpleObjectList2 = GetList(ListType, flags, pobSrch);
            return ppIVsSimpleObjectList2 != null ? VSConstants.S_OK : VSConstants.E_FAIL;
        }

        int IVsSimpleLibrary2.GetSeparatorStringWithOwnership(out string pbstrSeparator)
        {
            pbstrSeparator = ".";
            return VSConstants.S_OK;
        }

        int IVsSimpleLibrary2.GetSupportedCategoryFields2(int Category, out uint pgrfCatField)
        {
            pgrfCatField = GetSupportedCategoryFields((uint)Category);
            return VSConstants.S_OK;
        }

        int IVsSimpleLibrary2.LoadState(IStream pIStream, LIB_PERSISTTYPE lptType) => VSConstants.E_NOTIMPL;

        int IVsSimpleLibrary2.RemoveBrowseContainer(uint dwReserved, string pszLibName) => VSConstants.E_NOTIMPL;

        int IVsSimpleLibrary2.SaveState(IStream pIStream, LIB_PERSISTTYPE lptType) => VSConstants.E_NOTIMPL;

        int IVsSimpleLibrary2.UpdateCounter(out uint pCurUpdate)
        {
            pCurUpdate = GetUpdateCounter();
            return VSConstants.S_OK;
        }
    }
}
