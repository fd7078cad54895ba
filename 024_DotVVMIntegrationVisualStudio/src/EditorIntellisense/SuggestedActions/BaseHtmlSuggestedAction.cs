/*
 * Common base for HTML suggested actions in the editor, holding the view, buffer, element,
 * attribute, caret position, display name and action id given at construction. It supplies
 * defaults for the optional ISuggestedAction members: no nested action sets, no preview and no
 * icon. Subclasses implement InvokeAsync, and the synchronous Invoke runs it and logs any
 * exception. Equality and hashing use the same set of fields, and the action id doubles as the
 * telemetry id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using JetBrains.Annotations;
using Microsoft.Html.Core.Tree.Utility;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions
{
    public abstract class BaseHtmlSuggestedAction : ISuggestedAction, ITelemetryIdProvider<Guid>
    {
        public ITextView TextView { get; }
        public ITextBuffer TextBuffer { get;  }
        public ElementNode Element { get; }
        public AttributeNode Attribute { get; }
        public int CaretPosition { get; }

        public string DisplayName { get; }
        public Guid ActionId { get; }

        /// <summary>
        /// Stores the arguments as given without null checks; Equals and GetHashCode treat two null
        /// fields as matching.
        /// </summary>
        public BaseHtmlSuggestedAction(ITextView textView, ITextBuffer textBuffer, ElementNode element, AttributeNode attribute, int caretPosition, string displayName, Guid actionId)
        {
            this.TextView = textView;
            this.TextBuffer = textBuffer;
            this.Element = element;
            this.Attribute = attribute;
            this.DisplayName = displayName;
            this.ActionId = actionId;
            this.CaretPosition = caretPosition;
        }

        public virtual void Dispose()
        {
        }

        public virtual bool TryGetTelemetryId(out Guid telemetryId)
        {
            telemetryId = ActionId;
            return true;
        }

        public abstract Task InvokeAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Get the additional set of suggested actions associated with this action.
        /// </summary>
        public virtual Task<IEnumerable<SuggestedActionSet>> GetActionSetsAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(Enumerable.Empty<SuggestedActionSet>());
        }

        public virtual Task<object> GetPreviewAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Declared async void to fit the synchronous ISuggestedAction.Invoke signature. No caller
        /// can await it, so this catch is the only place an exception from InvokeAsync is handled.
        /// </summary>
        public async void Invoke(CancellationToken cancellationToken)
        {
            try
            {
                await InvokeAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                ex.Log();
            }
        }

      
        public virtual bool HasActionSets => false;

        public virtual string DisplayText => DisplayName;
        public virtual ImageMoniker IconMoniker => default(ImageMoniker);
        public virtual string IconAutomationText => null;
        public virtual string InputGestureText => "";
        public virtual bool HasPreview => false;

        /// <summary>
        /// Two actions match only if both derive from this class and agree on view, buffer,
        /// element, attribute, display name and action id. CaretPosition is ignored, so the same
        /// action offered at two caret positions counts as one.
        /// </summary>
        public bool Equals(ISuggestedAction action)
        {
            if (action is BaseHtmlSuggestedAction a)
                return
                    Equals(TextView, a.TextView) &&
                    Equals(TextBuffer, a.TextBuffer) &&
                    Equals(Element, a.Element) &&
                    Equals(Attribute, a.Attribute) &&
                    string.Equals(DisplayName, a.DisplayName) &&
                    ActionId.Equals(a.ActionId);

            return false;
        }

        public override bool Equals([CanBeNull] object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The cast makes overload resolution pick the ISuggestedAction overload above rather
            // than this one, so there is no recursion.
            return obj is BaseHtmlSuggestedAction && Equals((BaseHtmlSuggestedAction)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same six fields as Equals in the same order, with null as 0; unchecked
            // lets the multiply by 397 wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = TextView != null ? TextView.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (TextBuffer != null ? TextBuffer.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Element != null ? Element.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Attribute != null ? Attribute.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ActionId.GetHashCode();
                return hashCode;
            }
        }
    }
}
