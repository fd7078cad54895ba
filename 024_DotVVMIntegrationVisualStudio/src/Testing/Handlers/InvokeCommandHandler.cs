/*
 * Runs an editor command through the active HTML editor controller and echoes the command, its
 * status and its result back to the test client.
 */
using System;
using DotVVM.Integration.VisualStudio.UITestingHelper;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using Microsoft.VisualStudio;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [System.ComponentModel.Composition.Export(typeof(ITestingServerMessageHandler))]
    public class InvokeCommandHandler : TestingServerMessageHandler<InvokeCommandMessage>
    {
        protected override object ProcessMessageCore(InvokeCommandMessage message)
        {
            var controller = GetHtmlController();
            if (message.CommandGroup == VSConstants.VSStd2K && message.CommandId == (int)VSConstants.VSStd2KCmdID.TYPECHAR)
            {
                // Convert.ToChar turns a numeric code or a one-character string into a char, and
                // the reply echoes this converted value.
                message.InputArg = Convert.ToChar(message.InputArg);
            }
            // This is copied to a local because a property cannot be passed by ref. The value
            // after the call is returned as OutputArg.
            var outputArg = message.OutputArg;

            var result = controller.InvokeViaEntryPoint(message.CommandGroup, message.CommandId, message.InputArg, ref outputArg);
            return new InvokeCommandResponseMessage()
            {
                CommandGroup = message.CommandGroup,
                CommandId = message.CommandId,
                InputArg = message.InputArg,
                OutputArg = outputArg,
                Status = result.Status,
                WasExecuted = result.WasExecuted,
                Result = result.Result
            };
        }
    }

}
