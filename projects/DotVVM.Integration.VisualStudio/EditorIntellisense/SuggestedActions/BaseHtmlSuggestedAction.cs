/*
 * Abstract base for Visual Studio light-bulb suggested actions on dothtml markup. It holds a
 * context, a display name and an id, and supplies the "nothing" answers for nested action sets,
 * previews, icon and gesture text, so subclasses only implement InvokeAsync. The synchronous
 * Invoke hands InvokeAsync to the context's threading service. Equality and hashing both use the
 * same three values, so two instances built from equal inputs compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions
{
    public abstract class BaseHtmlSuggestedAction : ISuggestedAction, IEquatable<ISuggestedAction>
    {
        public SuggestedActionContext SuggestedActionContext { get; }
        /// <summary>
        /// Performs the actual edit. It is called only through Invoke, and the cancellation token
        /// is passed on unchanged.
        /// </summary>
        public abstract Task InvokeAsync(CancellationToken cancellationToken);

        public string DisplayName { get; }

        /// <summary>
        ///     Id of the suggested action.
        /// </summary>
        public Guid ActionId { get; }

        public BaseHtmlSuggestedAction(SuggestedActionContext suggestedActionContext, string displayName, Guid actionId)
        {
            SuggestedActionContext = suggestedActionContext;
            DisplayName = displayName;
            ActionId = actionId;
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        ///     Suggested actions should implement this method to return a unique ID. This info will be used in telemetry.
        /// </summary>
        public virtual bool TryGetTelemetryId(out Guid telemetryId)
        {
            // Reports ActionId as the telemetry id and always succeeds. Subclasses that pass one
            // static Guid therefore share a telemetry id across all their instances.
            telemetryId = ActionId;
            return true;
        }

        public virtual Task<IEnumerable<SuggestedActionSet>> GetActionSetsAsync(CancellationToken cancellationToken)
        {
            // Returns an empty set, matching HasActionSets being false.
            return Task.FromResult(Enumerable.Empty<SuggestedActionSet>());
        }

        public virtual Task<object> GetPreviewAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<object>(null);
        }

        public void Invoke(CancellationToken cancellationToken)
        {
            // ISuggestedAction.Invoke is synchronous, so the async work is wrapped in a lambda and
            // given to ThreadingService.RunNonBlocking instead of being awaited here.
            SuggestedActionContext.ThreadingService.RunNonBlocking(async () =>
            {
                await InvokeAsync(cancellationToken);
            });
        }

        public virtual bool HasActionSets => false;

        public virtual string DisplayText => DisplayName;

        /// <summary>
        /// default(ImageMoniker) means no icon. Subclasses override this to show one.
        /// </summary>
        public virtual ImageMoniker IconMoniker => default(ImageMoniker);

        public virtual string IconAutomationText => null;

        /// <summary>
        ///     Default text for the input gesture associated with this command. Do not include any localized text in the string.
        /// </summary>
        public virtual string InputGestureText => "";

        public virtual bool HasPreview => false;

        /// <summary>
        /// Any action not derived from this base, including null, is unequal. Instances of
        /// different subclasses with the same context, display name and id compare equal. The
        /// context is compared with object.Equals, so its own Equals decides that part.
        /// </summary>
        public bool Equals(ISuggestedAction action)
        {
            var htmlSuggestedAction = action as BaseHtmlSuggestedAction;
            if (htmlSuggestedAction != null)
            {
                return Equals(SuggestedActionContext, htmlSuggestedAction.SuggestedActionContext)
                       && string.Equals(DisplayName, htmlSuggestedAction.DisplayName) && ActionId.Equals(htmlSuggestedAction.ActionId);
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // After the cast, overload resolution picks Equals(ISuggestedAction), because the
            // interface is a more specific target than object.
            return obj is BaseHtmlSuggestedAction && Equals((BaseHtmlSuggestedAction)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the same three values that Equals compares, so equal actions hash alike. A
                // null context or name contributes 0, and the multiply by 397 wraps on overflow
                // inside unchecked.
                int hashCode = SuggestedActionContext != null ? SuggestedActionContext.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ActionId.GetHashCode();
                return hashCode;
            }
        }
    }
}
