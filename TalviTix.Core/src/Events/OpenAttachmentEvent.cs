/*
 * Prism aggregator event that passes an AttachmentViewModel to its subscribers.
 */
using Prism.Events;
using TalviTix.Core.ViewModels.Domain;

namespace TalviTix.Core.Events
{
    public class OpenAttachmentEvent : PubSubEvent<AttachmentViewModel>
    {
    }
}
