/*
 * Prism aggregator event that passes a ControlViewModel to its subscribers.
 */
using Prism.Events;
using TalviTix.Core.ViewModels.Domain;

namespace TalviTix.Core.Events
{
    public class ControlValueUpdatedEvent : PubSubEvent<ControlViewModel>
    {
    }
}
