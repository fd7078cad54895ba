/*
 * Immutable snapshot of where a suggested action was requested: the view, the buffer, the caret,
 * the HTML element and attribute, the position kind and the threading service. Equality and
 * hashing use only the view, buffer, element and attribute. Two contexts at different caret
 * positions in the same attribute therefore compare equal and hash alike.
 */
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Html.Tree.Utility;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure
{
    public class SuggestedActionContext
    {
        public SuggestedActionContext(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType, IThreadingService threadingService)
        {
            TextView = textView;
            TextBuffer = textBuffer;
            CaretPosition = caretPosition;
            Element = element;
            Attribute = attribute;
            PositionType = positionType;
            ThreadingService = threadingService;
        }

        public ITextView TextView { get; }
        public ITextBuffer TextBuffer { get; }
        public int CaretPosition { get; }
        public ElementNode Element { get; }
        public AttributeNode Attribute { get; }
        public HtmlPositionType PositionType { get; }
        public IThreadingService ThreadingService { get; }

        /// <summary>
        /// Expects a non-null context, since its members are read directly. The static
        /// object.Equals calls handle null members on either side.
        /// </summary>
        public bool Equals(SuggestedActionContext context)
        {
            return Equals(TextView, context.TextView)
                   && Equals(TextBuffer, context.TextBuffer)
                   && Equals(Element, context.Element)
                   && Equals(Attribute, context.Attribute);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Any SuggestedActionContext, including a derived one, is compared by the same four
            // members.
            return obj is SuggestedActionContext && Equals((SuggestedActionContext)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same four members as Equals, multiplying by 397 and XOR-ing, so equal
            // contexts always hash equally. A null member contributes 0.
            int hashCode = (TextView != null ? TextView.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (TextBuffer != null ? TextBuffer.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (Element != null ? Element.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (Attribute != null ? Attribute.GetHashCode() : 0);

            return hashCode;
        }
    }
}
