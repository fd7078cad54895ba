/*
 * Marks a class as a MEF export and, through the MetadataAttribute, exposes its three properties
 * as export metadata read via IDirectiveCompletionProviderAttribute. Each value is set once in a
 * constructor and cannot be changed afterwards.
 */
using System;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DirectiveCompletionProviderAttribute : ExportAttribute, IDirectiveCompletionProviderAttribute
    {
        public DirectiveCompletionProviderAttribute(DothtmlCompletionType completionType, string directiveName, string directiveValueType)
        {
            CompletionType = completionType;
            DirectiveName = directiveName;
            DirectiveValueType = directiveValueType;
        }

        /// <summary>
        /// Defaults the directive name to "*" and the value type to "Generic". The two-argument
        /// overload keeps the given name but likewise defaults the value type to "Generic".
        /// </summary>
        public DirectiveCompletionProviderAttribute(DothtmlCompletionType completionType)
            : this (completionType, "*", "Generic")
        {
        }

        public DirectiveCompletionProviderAttribute(DothtmlCompletionType completionType, string directiveName)
            : this(completionType, directiveName, "Generic")
        {
        }

        public DothtmlCompletionType CompletionType { get; private set; }

        public string DirectiveName { get; private set; }

        public string DirectiveValueType { get; private set; }
    }

}
