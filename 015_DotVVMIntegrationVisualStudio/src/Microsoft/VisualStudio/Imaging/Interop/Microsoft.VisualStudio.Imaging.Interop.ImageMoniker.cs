/*
 * Declares a COM interop struct pairing a GUID with an integer id, laid out sequentially with
 * eight-byte packing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Imaging.Interop
{
    [TypeIdentifier("EC05985A-3DBD-49E4-B02A-8C111AD14285", "Microsoft.VisualStudio.Imaging.Interop.ImageMoniker")]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct ImageMoniker
    {
        public Guid Guid;
        public int Id;
    }
}
