/*
 * Symbol-based IControlType carrying the control's type, an optional data-context requirement, the
 * virtual path of a markup control and any error from loading it. Equality and hashing use the
 * type symbol, the data context and the virtual path, so separate instances describing the same
 * control compare equal; Error is ignored.
 */
using System;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeControlType : IControlType
    {
        public DesignTimeTypeDescriptor Type { get; }
        public string VirtualPath { get; }
        ITypeDescriptor IControlType.Type => Type;
        public DesignTimeTypeDescriptor DataContextRequirement { get; }
        ITypeDescriptor IControlType.DataContextRequirement => DataContextRequirement;
        public string Error { get; }

        public DesignTimeControlType(DesignTimeTypeDescriptor type, DesignTimeTypeDescriptor viewModel = null, string virtualPath = null, string error = null)
        {
            this.Type = type;
            this.DataContextRequirement = viewModel;
            this.VirtualPath = virtualPath;
            this.Error = error;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DesignTimeControlType)obj);
        }

        /// <summary>
        /// Types match by symbol. When this instance has no DataContextRequirement, the
        /// data-context check passes whatever the other holds.
        /// </summary>
        protected bool Equals(DesignTimeControlType other)
        {
            return Type?.Symbol == other?.Type?.Symbol &&
                       (DataContextRequirement?.IsEqualTo(other.DataContextRequirement) ?? true)
                   && VirtualPath == other.VirtualPath;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null parts are replaced by fixed constants, and unchecked lets the weighted sum
                // wrap on overflow instead of throwing.
                return ((Type?.Symbol?.GetHashCode() ?? 31212) * 397) + ((DataContextRequirement?.Symbol?.GetHashCode() ?? 54263312) * 41) + (VirtualPath?.GetHashCode() ?? 14512);
            }
        }
    }
}
