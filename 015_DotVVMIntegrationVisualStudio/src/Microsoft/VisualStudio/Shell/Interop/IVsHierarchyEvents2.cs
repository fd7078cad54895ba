/*
 * Declares a COM interface, based on IUnknown, that reports an item added under a parent after a
 * sibling.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [TypeIdentifier]
    [Guid("0D707B06-F2E8-4556-A98A-D015B67AE3EF")]
    [ComImport]
    [InterfaceType( ComInterfaceType.InterfaceIsIUnknown) ]
    public interface IVsHierarchyEvents2
    {
        /// <summary>
        /// PreserveSig keeps the int HRESULT as the return value instead of turning failures into
        /// exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int OnItemAdded(
            [In] uint itemidParent,
            [In] uint itemidSiblingPrev,
            [In] uint itemidAdded,
            [In] bool ensureVisible
        );
    }
}
