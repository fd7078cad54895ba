/*
 * Shows DotVVM results in Visual Studio's find-references list by registering as a symbol library.
 * PresentNavigableItemsAsync wraps the items in an ObjectList inside a NavInfo and starts an
 * object search with this library's Guid. Visual Studio then calls back into GetList with those
 * search criteria, and the NavInfo builds the list to display. Instances come only from
 * GetLibraryManagerAsync. The refactoring notifications are all declined with E_FAIL.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using IServiceProvider = Microsoft.VisualStudio.Shell.IAsyncServiceProvider;

namespace DotVVM.Integration.VisualStudio.FindResults
{
    /// <summary>
    /// The fixed Guid identifies the library. It is read through LibraryGuid when the search is
    /// started.
    /// </summary>
    [Guid("c48bb5d4-c92d-45e4-a07f-1fa9697fc82c")]
    public class LibraryManager :
        AbstractLibraryManager,
        IVsRefactorNotify
    {
        /// <summary>
        /// This provider supplies the object search service when results are presented.
        /// </summary>
        public IServiceProvider ServiceProvider { get; }

        protected LibraryManager(IVsShell vsShell, IServiceProvider asyncServiceProvider) : base(vsShell)
        {
            this.ServiceProvider = asyncServiceProvider;
        }

        /// <summary>
        /// Returns null when the shell service cannot be obtained, so callers must handle a missing
        /// manager.
        /// </summary>
        public static async Task<LibraryManager> GetLibraryManagerAsync(IServiceProvider serviceProvider)
        {
            var miscVsShell = await serviceProvider.GetServiceAsync(typeof(SVsShell)) as IVsShell;

            if (miscVsShell is null)
                return null;

            return new LibraryManager(miscVsShell, serviceProvider);
        }

        public override uint GetLibraryFlags()
        {
            // This flag tells Visual Studio that the library can list references, which is the
            // kind of search that PresentObjectListAsync issues.
            return (uint)_LIB_FLAGS2.LF_SUPPORTSLISTREFERENCES;
        }

        public async Task PresentNavigableItemsAsync(string title, IList<AbstractTreeItem> items)
        {
            // The search service is a COM service, so the work switches to the UI thread before it
            // is touched.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            var itemsForObjectList = items;
            await PresentObjectListAsync(title, new ObjectList(itemsForObjectList, this));
        }

        protected override IVsSimpleObjectList2 GetList(uint listType, uint flags, VSOBSEARCHCRITERIA2[] pobSrch)
        {
            // Only a hierarchy request that matches the reference search built in
            // PresentObjectListAsync gets a list. Any other request returns null.
            if (listType == (uint)_LIB_LISTTYPE.LLT_HIERARCHY && IsSymbolObjectList((_LIB_LISTFLAGS)flags, pobSrch))
            {
                // IsSymbolObjectList has already confirmed that the single criterion carries a
                // NavInfo.
                var navInfo = (NavInfo)pobSrch[0].pIVsNavInfo;
                return navInfo.CreateObjectList();
            }

            return null;
        }

        private bool IsSymbolObjectList(_LIB_LISTFLAGS flags, VSOBSEARCHCRITERIA2[] pobSrch)
        {
            // All five conditions must hold: a search filter is in use, exactly one criterion is
            // given, the list-references option is set, and the criterion carries a NavInfo.
            return (flags & _LIB_LISTFLAGS.LLF_USESEARCHFILTER) != 0
                  && pobSrch != null
                  && pobSrch.Length == 1
                  && (pobSrch[0].grfOptions & (uint)_VSOBSEARCHOPTIONS2.VSOBSO_LISTREFERENCES) != 0
                  && pobSrch[0].pIVsNavInfo is NavInfo;
        }

        protected override uint GetSupportedCategoryFields(uint category)
        {
            // Only the list-type category reports support, and only for hierarchy lists. Every
            // other category reports no fields.
            switch (category)
            {
                case (uint)LIB_CATEGORY.LC_LISTTYPE:
                    return (uint)_LIB_LISTTYPE.LLT_HIERARCHY;

                default:
                    return (uint)_LIB_LISTFLAGS.LLF_NONE;
            }
        }

        protected override uint GetUpdateCounter()
        {
            // The counter never changes.
            return 0;
        }

        private async Task PresentObjectListAsync(string title, ObjectList objectList)
        {
            var navInfo = new NavInfo(objectList);

            var vsFindSymbol = (IVsFindSymbol)await ServiceProvider.GetServiceAsync(typeof(SVsObjectSearch));
            // The title becomes the search name, and the NavInfo carries the object list. Visual
            // Studio hands both back to GetList.
            var searchCriteria = new VSOBSEARCHCRITERIA2
            {
                dwCustom = 0,
                eSrchType = VSOBSEARCHTYPE.SO_SUBSTRING,
                grfOptions = (uint)_VSOBSEARCHOPTIONS.VSOBSO_CASESENSITIVE | (uint)_VSOBSEARCHOPTIONS2.VSOBSO_LISTREFERENCES,
                pIVsNavInfo = navInfo,
                szName = title
            };

            // DoSearch takes the Guid by ref, so the property value is copied into a local first.
            var libraryGuid = LibraryGuid;
            // A failing HRESULT from the search becomes an exception for the awaiting caller.
            ErrorHandler.ThrowOnFailure(vsFindSymbol.DoSearch(ref libraryGuid, new[] { searchCriteria }));
        }

        /// <summary>
        /// Returning E_FAIL from each refactoring callback declines the change.
        /// </summary>
        public int OnAddParams(IVsHierarchy pHier, uint itemid, string lpszRQName, uint cParams, uint[] rgszParamIndexes, string[] rgszRQTypeNames, string[] rgszParamNames)
        {
            return VSConstants.E_FAIL;
        }

        public int OnBeforeAddParams(IVsHierarchy pHier, uint itemid, string lpszRQName, uint cParams, uint[] rgszParamIndexes, string[] rgszRQTypeNames, string[] rgszParamNames, out System.Array prgAdditionalCheckoutVSITEMIDs)
        {
            // The out array must be assigned before returning, so an empty array is supplied.
            prgAdditionalCheckoutVSITEMIDs = Array.Empty<int>();
            return VSConstants.E_FAIL;
        }

        public int OnBeforeGlobalSymbolRenamed(IVsHierarchy pHier, uint itemid, uint cRQNames, string[] rglpszRQName, string lpszNewName, out System.Array prgAdditionalCheckoutVSITEMIDs)
        {
            prgAdditionalCheckoutVSITEMIDs = Array.Empty<int>();
            return VSConstants.E_FAIL;
        }

        public int OnBeforeRemoveParams(IVsHierarchy pHier, uint itemid, string lpszRQName, uint cParamIndexes, uint[] rgParamIndexes, out System.Array prgAdditionalCheckoutVSITEMIDs)
        {
            prgAdditionalCheckoutVSITEMIDs = Array.Empty<int>();
            return VSConstants.E_FAIL;
        }

        public int OnBeforeReorderParams(IVsHierarchy pHier, uint itemid, string lpszRQName, uint cParamIndexes, uint[] rgParamIndexes, out System.Array prgAdditionalCheckoutVSITEMIDs)
        {
            prgAdditionalCheckoutVSITEMIDs = Array.Empty<int>();
            return VSConstants.E_FAIL;
        }

        public int OnGlobalSymbolRenamed(IVsHierarchy pHier, uint itemid, uint cRQNames, string[] rglpszRQName, string lpszNewName)
        {
            return VSConstants.E_FAIL;
        }

        public int OnRemoveParams(IVsHierarchy pHier, uint itemid, string lpszRQName, uint cParamIndexes, uint[] rgParamIndexes)
        {
            return VSConstants.E_FAIL;
        }

        public int OnReorderParams(IVsHierarchy pHier, uint itemid, string lpszRQName, uint cParamIndexes, uint[] rgParamIndexes)
        {
            return VSConstants.E_FAIL;
        }
    }
}
