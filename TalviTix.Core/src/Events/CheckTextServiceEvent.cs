/*
 * Prism aggregator event whose payload is a ControlViewModel instance.
 */
using Prism.Events;
using TalviTix.Core.ViewModels.Domain;

namespace TalviTix.Core.Events
{
    public class CheckTextServiceEvent : PubSubEvent<ControlViewModel>
    {
    }
}
