/*
 * Prism aggregator event that passes a TicketViewModel to its subscribers.
 */
using Prism.Events;
using TalviTix.Core.ViewModels.Domain;

namespace TalviTix.Core.Events
{
    public class SelectTicketEvent : PubSubEvent<TicketViewModel>
    {
    }
}
