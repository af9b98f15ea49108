/*
 * Prism aggregator event whose payload is a single string value.
 */
using Prism.Events;

namespace TalviTix.Core.Events
{
    public class NavigateEvent : PubSubEvent<string>
    {
    }
}
