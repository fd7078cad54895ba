/*
 * Runs the completion session inside dothtml directive blocks, using the base class's
 * StartSession, Filter, Complete and Cancel and its currentSession field. ProcessCommands commits
 * on space, Return or Tab, and after a successful space or Tab commit it opens a new list at once.
 * ProcessTyping opens or narrows the list on every typed character and on backspace.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorCommands.LanguageBlocks
{
    public class DirectiveBlockCommandHandler : SimpleBlockCommandHandler
    {
        public DirectiveBlockCommandHandler(ITextView textView) : base(textView)
        {
        }

        protected override bool ProcessCommands(System.Guid groupId, int id, object inputArg, object outputArg)
        {
            bool ret = false;

            if (groupId == VSConstants.VSStd2K)
            {
                switch ((VSConstants.VSStd2KCmdID)id)
                {
                    case VSConstants.VSStd2KCmdID.COMPLETEWORD:
                    case VSConstants.VSStd2KCmdID.AUTOCOMPLETE: ret = StartSession(); break;
                    case VSConstants.VSStd2KCmdID.TYPECHAR:
                        // Space is the only committing character here; when Complete reports a
                        // commit, a new session is started immediately after it.
                        if (GetTypedChar(groupId, id, inputArg) == ' ')
                        {
                            ret = Complete(false);
                            if (ret) StartSession();
                        }
                        break;
                    // Return commits without reopening a list, unlike space and Tab.
                    case VSConstants.VSStd2KCmdID.RETURN: ret = Complete(false); break;
                    case VSConstants.VSStd2KCmdID.TAB:
                        ret = Complete(true);
                        if (ret) StartSession();
                        break;
                    case VSConstants.VSStd2KCmdID.CANCEL: ret = Cancel(); break;
                }
            }

            return ret;
        }

        protected override bool ProcessTyping(System.Guid groupId, int id, char typedChar, object inputArg, object outputArg)
        {

            if (groupId == VSConstants.VSStd2K)
            {
                switch ((VSConstants.VSStd2KCmdID)id)
                {
                    case VSConstants.VSStd2KCmdID.TYPECHAR:
                        // Any typed character, not just letters, tries to open a session, and the
                        // open list is filtered when none is started.
                        if (!StartSession())
                            Filter();
                        break;
                    case VSConstants.VSStd2KCmdID.BACKSPACE:
                        // With no open session a backspace tries to reopen the list; otherwise the
                        // list is re-filtered.
                        if (currentSession == null)
                            StartSession();
                        else
                            Filter();
                        break;
                }
            }
            // Returns false for every command, unlike the binding handler, which returns true.
            return false;
        }

        protected override IDictionary<System.Guid, ISet<int>> GetSupportedCommands()
        {
            // Same commands as the binding handler except SHOWMEMBERLIST, which is not listed
            // here.
            return new Dictionary<System.Guid, ISet<int>>
            {
                { VSConstants.VSStd2K, new SortedSet<int>
                {
                    (int)VSConstants.VSStd2KCmdID.AUTOCOMPLETE,
                    (int)VSConstants.VSStd2KCmdID.COMPLETEWORD,
                    (int)VSConstants.VSStd2KCmdID.RETURN,
                    (int)VSConstants.VSStd2KCmdID.TAB,
                    (int)VSConstants.VSStd2KCmdID.CANCEL,
                    (int)VSConstants.VSStd2KCmdID.TYPECHAR,
                    (int)VSConstants.VSStd2KCmdID.BACKSPACE
                }
            }
            };
        }
    }
}
