/*
 * Describes a control type for the design-time markup tree: the control's type descriptor, the
 * view model type its data context requires, the virtual path of its markup and any error text.
 * Instances are immutable, and their equality and hash code let them be compared or used as keys.
 */
using System;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeControlType : IControlType
    {
        public DesignTimeControlType(DesignTimeTypeDescriptor type, DesignTimeTypeDescriptor viewModel = null, string virtualPath = null, string error = null)
        {
            Type = type;
            DataContextRequirement = viewModel;
            VirtualPath = virtualPath;
            Error = error;
        }

        public DesignTimeTypeDescriptor Type { get; }

        public string VirtualPath { get; }

        public DesignTimeTypeDescriptor DataContextRequirement { get; }

        ITypeDescriptor IControlType.Type => Type;

        ITypeDescriptor IControlType.DataContextRequirement => DataContextRequirement;

        public string Error { get; }

        /// <summary>
        /// Only objects of the exact same runtime type can be equal, so a derived instance never
        /// equals a base one.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((DesignTimeControlType)obj);
        }

        /// <summary>
        /// Control types match when they refer to the same Roslyn symbol, their virtual paths are
        /// equal and their data context requirements match. If this instance has no requirement,
        /// that check passes. Error is not compared.
        /// </summary>
        protected bool Equals(DesignTimeControlType other) =>
            (ReferenceEquals(Type?.Symbol, other?.Type?.Symbol) && 
             (DataContextRequirement?.IsEqualTo(other.DataContextRequirement) ?? true) &&
             VirtualPath == other.VirtualPath);

        public override int GetHashCode() {
            unchecked {
                var hashCode = (Type?.Symbol?.GetHashCode() ?? 31212) * 397;
                hashCode += (DataContextRequirement?.Symbol?.GetHashCode() ?? 54263312) * 41;
                hashCode += VirtualPath?.GetHashCode() ?? 14512;
                return hashCode;
            }
        }
    }
}
