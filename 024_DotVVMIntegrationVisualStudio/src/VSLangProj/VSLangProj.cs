/*
 * COM interop declarations that let managed code reach a project's reference list: VSProject
 * exposes a References collection that is enumerated, or indexed through Item, to get Reference
 * objects.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;

namespace VSLangProj
{
  /// <summary>
  /// Matched to the COM interface by its GUID.
  /// </summary>
  [ComImport]
  [System.Reflection.DefaultMember("Item")]
  [Guid("B8758EE4-0553-4BC9-8432-440449D35C14")]
  [TypeIdentifier]
  public interface References : System.Collections.IEnumerable
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(0)]
    [return: MarshalAs(UnmanagedType.Interface)]
    Reference Item([In, MarshalAs(UnmanagedType.Struct)] object index);

    /// <summary>
    /// DISPID -4 is the COM new-enumerator slot, and the custom marshaler wraps the returned
    /// enumerator as an IEnumerator for foreach.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(-4)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new System.Collections.IEnumerator GetEnumerator();
  }

  [ComImport]
  [Guid("2CFB826F-F6BF-480D-A546-95A0381CC411")]
  [TypeIdentifier]
  public interface VSProject
  {
    [DispId(1)]
    References References { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }
}
