using System;
using System.Collections.Generic;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.FindResults
{
    /// <summary>
    /// Flat result list shown by the object manager: one row per tree item, with the item's glyph
    /// and display text; going to source is left to the item.
    /// </summary>
    public class ObjectList : IVsSimpleObjectList2
    {
        private readonly IList<AbstractTreeItem> items;

        public AbstractLibraryManager LibraryManager { get; }

        public ObjectList(IList<AbstractTreeItem> items, AbstractLibraryManager libraryManager)
        {
            this.items = items;
            LibraryManager = libraryManager;
        }

        public int GetFlags(out uint pFlags)
        {
            pFlags = (uint)_VSTREEFLAGS.TF_NOEXPANSION;
            return VSConstants.S_OK;
        }

        public int GetCapabilities2(out uint pgrfCapabilities)
        {
            pgrfCapabilities = 0;
            return VSConstants.S_OK;
        }

        public int UpdateCounter(out uint pCurUpdate)
        {
            pCurUpdate = 0;
            return VSConstants.S_OK;
        }

        public int GetItemCount(out uint pCount)
        {
            pCount = (uint)items.Count;
            return VSConstants.S_OK;
        }

        public int GetDisplayData(uint Index, VSTREEDISPLAYDATA[] pData)
        {
            pData[0].Image = items[(int)Index].GlyphIndex;
            pData[0].SelectedImage = items[(int)Index].GlyphIndex;
            return VSConstants.S_OK;
        }

        public int GetTextWithOwnership(uint Index, VSTREETEXTOPTIONS tto, out string pbstrText)
        {
            pbstrText = items[(int)Index].DisplayText;
            return VSConstants.S_OK;
        }

        public int GetTipTextWithOwnership(uint Index, VSTREETOOLTIPTYPE eTipType, out string pbstrText)
        {
            pbstrText = items[(int)Index].Description;
            return VSConstants.S_OK;
        }

        public int GetCategoryField2(uint Index, int Category, out uint pfCatField)
        {
            if (Category == (int)LIB_CATEGORY.LC_LISTTYPE)
            {
                pfCatField = (uint)_LIB_LISTTYPE.LLT_HIERARCHY;
                return VSConstants.S_OK;
            }
            pfCatField = 0;
            return VSConstants.E_FAIL;
        }

        public int GetBrowseObject(uint Index, out object ppdispBrowseObj)
        {
            ppdispBrowseObj = null;
            return VSConstants.E_NOTIMPL;
        }

        public int GetUserContext(uint Index, out object ppunkUserCtx)
        {
            ppunkUserCtx = null;
            return VSConstants.E_NOTIMPL;
        }

        public int ShowHelp(uint Index) => VSConstants.E_NOTIMPL;

        public int GetSourceContextWithOwnership(uint Index, out string pbstrFilename, out uint pulLineNum)
        {
            pbstrFilename = items[(int)Index].FilePath;
            pulLineNum = (uint)Math.Max(0, items[(int)Index].LineNumber);
            return VSConstants.S_OK;
        }

        public int CountSourceItems(uint Index, out IVsHierarchy ppHier, out uint pItemid, out uint pcItems)
        {
            ppHier = null;
            pItemid = 0;
            pcItems = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int GetMultipleSourceItems(uint Index, uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel) => VSConstants.E_NOTIMPL;

        public int CanGoToSource(uint Index, VSOBJGOTOSRCTYPE SrcType, out int pfOK)
        {
            pfOK = items[(int)Index].CanGoToReference() ? 1 : 0;
            return VSConstants.S_OK;
        }

        public int GoToSource(uint Index, VSOBJGOTOSRCTYPE SrcType) => items[(int)Index].GoToSource();

        public int GetContextMenu(uint Index, out Guid pclsidActive, out int pnMenuId, out IOleCommandTarget ppCmdTrgtActive)
        {
            pclsidActive = Guid.Empty;
            pnMenuId = 0;
            ppCmdTrgtActive = null;
            return VSConstants.E_NOTIMPL;
        }

        public int QueryDragDrop(uint Index, IDataObject pDataObject, uint grfKeyState, ref uint pdwEffect) => VSConstants.E_NOTIMPL;

        public int DoDragDrop(uint Index, IDataObject pDataObject, uint grfKeyState, ref uint pdwEffect) => VSConstants.E_NOTIMPL;

        public int CanRename(uint Index, string pszNewName, out int pfOK)
        {
            pfOK = 0;
            return VSConstants.S_OK;
        }

        public int DoRename(uint Index, string pszNewName, uint grfFlags) => VSConstants.E_NOTIMPL;

        public int CanDelete(uint Index, out int pfOK)
        {
            pfOK = 0;
            return VSConstants.S_OK;
        }

        public int DoDelete(uint Index, uint grfFlags) => VSConstants.E_NOTIMPL;

        public int FillDescription2(uint Index, uint grfOptions, IVsObjectBrowserDescription3 pobDesc) => VSConstants.E_NOTIMPL;

        public int EnumClipboardFormats(uint Index, uint grfFlags, uint celt, VSOBJCLIPFORMAT[] rgcfFormats, uint[] pcActual) => VSConstants.E_NOTIMPL;

        public int GetClipboardFormat(uint Index, uint grfFlags, FORMATETC[] pFormatetc, STGMEDIUM[] pMedium) => VSConstants.E_NOTIMPL;

        public int GetExtendedClipboardVariant(uint Index, uint grfFlags, VSOBJCLIPFORMAT[] pcfFormat, out object pvarFormat)
        {
            pvarFormat = null;
            return VSConstants.E_NOTIMPL;
        }

        public int GetProperty(uint Index, int propid, out object pvar)
        {
            pvar = null;
            return VSConstants.E_NOTIMPL;
        }

        public int GetNavInfo(uint Index, out IVsNavInfo ppNavInfo)
        {
            ppNavInfo = null;
            return VSConstants.E_NOTIMPL;
        }

        public int GetNavInfoNode(uint Index, out IVsNavInfoNode ppNavInfoNode)
        {
            ppNavInfoNode = null;
            return VSConstants.E_NOTIMPL;
        }

        public int LocateNavInfoNode(IVsNavInfoNode pNavInfoNode, out uint pulIndex)
        {
            pulIndex = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int GetExpandable3(uint Index, uint ListTypeExcluded, out int pfExpandable)
        {
            pfExpandable = 0;
            return VSConstants.S_OK;
        }

        public int GetList2(uint Index, uint ListType, uint flags, VSOBSEARCHCRITERIA2[] pobSrch, out IVsSimpleObjectList2 ppIVsSimpleObjectList2)
        {
            ppIVsSimpleObjectList2 = null;
            return VSConstants.E_NOTIMPL;
        }

        public int OnClose(VSTREECLOSEACTIONS[] ptca) => VSConstants.S_OK;
    }
}
