/*
 * A reply describing a completion session: its entry texts, whether it is active, the selected
 * item and whether the selection is strong.
 */
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public class GetCompletionSessionResponseMessage
    {
        public IEnumerable<string> Entries { get; set; }

        public bool IsSessionActive { get; set; }
        public string SelectedItem { get; set; }
        public bool IsStronglySelected { get; set; }
    }
}
