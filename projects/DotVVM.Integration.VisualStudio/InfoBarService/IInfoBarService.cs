/*
 * Asynchronously creates Visual Studio info bar elements with a list of actions, taking either a
 * plain title or an array of text message parts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Data;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    public interface IInfoBarService
    {
        Task<IVsInfoBarUIElement> CreateInfoBarAsync(
            string title,
            IEnumerable<InfoBarAction> actions);

        Task<IVsInfoBarUIElement> CreateInfoBarAsync(
            ITextMessagePart[] textMessageParts,
            IEnumerable<InfoBarAction> actions);
    }
}
