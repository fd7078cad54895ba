/*
 * Replays an editor command from a test message against the active WPF text view. It picks the
 * editor's default key processor from the MEF IKeyProcessorProvider exports and normalizes the
 * JSON argument. A typed character is then fed in as a WPF text-input event, and any other command
 * goes to the processor's SendCommand overload through reflection. The response echoes the command
 * with the argument in the form it was sent.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [Export(typeof(ITestingServerMessageHandler))]
    public class InvokeCommandHandler : TestingServerMessageHandler<InvokeCommandMessage>
    {
        protected override async Task<object> ProcessMessageCoreAsync(InvokeCommandMessage message)
        {
            var wpfTextView = await GetTextViewAsync();
            var target = wpfTextView.VisualElement;

            // Matched by runtime type name. FirstOrDefault gives null if no provider has that
            // name, and the next line then throws.
            var keyProcessorFactory = (await GetMefExportsAsync<IKeyProcessorProvider>())
                .FirstOrDefault(p => p.GetType().Name == "DefaultKeyProcessorFactory");

            var keyProcessor = keyProcessorFactory.GetAssociatedProcessor(wpfTextView);

            // The argument comes out of the JSON message as a JSON value; the editor takes it as a number or a string.
            if (message.InputArg is System.Text.Json.JsonElement json)
            {
                message.InputArg = json.ValueKind == System.Text.Json.JsonValueKind.Number ? json.GetInt32() : (object)json.ToString();
            }

            // For TYPECHAR, Convert.ToChar turns a numeric code such as 97 into 'a', or a
            // one-character string into its char. That char is then raised as text input on the
            // view, as if it were typed.
            if (message.CommandGroup == VSConstants.VSStd2K && message.CommandId == (int)VSConstants.VSStd2KCmdID.TYPECHAR)
            {
                message.InputArg = Convert.ToChar(message.InputArg);
                keyProcessor.TextInput(
                    new TextCompositionEventArgs(
                        Keyboard.PrimaryDevice,
                        new TextComposition(InputManager.Current, target, ((char)message.InputArg).ToString()))
                    {
                        RoutedEvent = TextCompositionManager.TextInputEvent,
                        Source = wpfTextView,
                    });
            }
            else
            {
                // The SendCommand overload is picked at runtime from the argument types, which is
                // why the argument is normalized to an int or a string above.
                ReflectionHelper.InvokeOverloadedMethod(keyProcessor, "SendCommand", message.CommandGroup, (uint)message.CommandId, message.InputArg);
            }
            return new InvokeCommandResponseMessage()
            { 
                CommandGroup = message.CommandGroup, 
                CommandId = message.CommandId, 
                InputArg = message.InputArg
            };
        }
    }
}
