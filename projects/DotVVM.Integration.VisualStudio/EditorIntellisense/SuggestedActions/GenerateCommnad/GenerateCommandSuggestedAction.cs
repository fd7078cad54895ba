/*
 * One lightbulb entry that, when invoked, asks GenerateCommandService to generate a command of its
 * fixed CommandType for the buffer, element and attribute captured in its context.
 */
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad
{
    public class GenerateCommandSuggestedAction : BaseHtmlSuggestedAction
    {
        public GenerateCommandService GenerateCommandService { get; }
        /// <summary>
        /// Fixed when the provider builds the action, and selects whether the generated method
        /// returns void or Task.
        /// </summary>
        public CommandType CommandType { get; }

        public GenerateCommandSuggestedAction(SuggestedActionContext suggestedActionContext, string displayName, Guid actionId, GenerateCommandService generateCommandService, CommandType commandType) :
            base(suggestedActionContext, displayName, actionId)
        {
            GenerateCommandService = generateCommandService;
            CommandType = commandType;
        }

        public override async Task InvokeAsync(CancellationToken cancellationToken)
        {
            await GenerateCommandService.GenerateCommandAsync(SuggestedActionContext.TextBuffer, SuggestedActionContext.Element, SuggestedActionContext.Attribute, CommandType);
        }
    }
}
