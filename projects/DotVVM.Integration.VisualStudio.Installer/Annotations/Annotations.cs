using System;

// ReSharper disable InheritdocConsiderUsage

#pragma warning disable 1591,  612, 618
#pragma warning disable 414, 649
#pragma warning disable 169

namespace DotVVM.Integration.VisualStudio.Installer.Annotations
{
    /// <summary>
    ///     Specifies the kind of type of collection element access to indicate during
    ///     Value Analysis dataflow analysis based on the semantics of the annotated API.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        ///     Specifies that the method doesn't read from a collection instance.
        /// </summary>
        None = 0,

        /// <summary>
        ///     Specifies that the method only reads the collection elements from a collection instance. 
        /// </summary>
        Read = 1,

        /// <summary>
        ///     Specifies that the method modifies the existing elements of a collection instance (it can be also a reading access).
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        ///     Specifies that the method complete rewrites the contents of a collection instance (it can be also a reading access.)
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }


    /// <summary>
    ///     Assertion condition type
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        ///     Indicates that the marked parameter should be evaluated to true
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        ///     Indicates that the marked parameter should be evaluated to false
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        ///     Indicates that the marked parameter should be evaluated to null value
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        ///     Indicates that the marked parameter should be evaluated to not null value
        /// </summary>
        IS_NOT_NULL = 3
    }


    /// <summary>
    ///     Specify what is considered to be used implicitly when marked.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>Only entity marked with attribute considered used.</summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>Indicates implicit access to a member.</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member.</summary>
        Assign = 2,
        /// <summary>
        ///     Indicates implicit instantiation of a type with fixed constructor signature.
        ///     That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type.</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }



    /// <summary>
    ///     Specify what is considered to be used implicitly for marked entities.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>Itself is used implicitly (for instance, if marked a type or a method).</summary>
        Default = Itself,

        /// <summary>Itself is considered as used.</summary>
        Itself = 1,

        /// <summary>Members of entity marked with attribute are considered as used.</summary>
        Members = 2,

        /// <summary>Entity marked with attribute and all its members considered as used.</summary>
        WithMembers = Itself | Members
    }

}
