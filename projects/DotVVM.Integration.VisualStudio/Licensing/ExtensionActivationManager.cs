/*
 * Activates three command handlers by invoking each handler's Activate delegate, skipping any that
 * is null.
 */
namespace DotVVM.Integration.VisualStudio.Licensing
{
    static class ExtensionActivationManager
    {
        internal static void Activate()
        {
            CommandsDeclaration.DocsCommandHandler.Activate?.Invoke();
            CommandsDeclaration.OptionsCommandHandler.Activate?.Invoke();
            CommandsDeclaration.BuyCommercialCommandHandler.Activate?.Invoke();

        }

    }
}
