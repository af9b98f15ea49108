/*
 * Prism aggregator event that passes a CallingCodeViewModel to its subscribers.
 */
using Prism.Events;
using TalviTix.Core.ViewModels.Domain;

namespace TalviTix.Core.Events
{
    public class SelectCallingCodeEvent : PubSubEvent<CallingCodeViewModel>
    {
    }
}
