using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.FindResults
{
    /// <summary>
    /// Carries a ready result list through the object manager's search back to the library that
    /// presents it.
    /// </summary>
    public class NavInfo : IVsNavInfo
    {
        private readonly ObjectList objectList;

        public NavInfo(ObjectList objectList)
        {
            this.objectList = objectList;
        }

        public IVsSimpleObjectList2 CreateObjectList() => objectList;

        public int EnumCanonicalNodes(out IVsEnumNavInfoNodes ppEnum)
        {
            ppEnum = null;
            return VSConstants.E_NOTIMPL;
        }

        public int EnumPresentationNodes(uint dwFlags, out IVsEnumNavInfoNodes ppEnum)
        {
            ppEnum = null;
            return VSConstants.E_NOTIMPL;
        }

        public int GetLibGuid(out Guid pGuid)
        {
            pGuid = objectList.LibraryManager.LibraryGuid;
            return VSConstants.S_OK;
        }

        public int GetSymbolType(out uint pdwType)
        {
            pdwType = (uint)_LIB_LISTTYPE.LLT_HIERARCHY;
            return VSConstants.S_OK;
        }
    }
}
