/*
 * Defines a Prism pub/sub event that carries session event change messages; its Message property
 * is filled only by the second constructor.
 */
using Prism.Events;

namespace IxreVex.Client.Common.Events;
public class SessionEventsChangedEvent : PubSubEvent<SessionEventsChangedEventMessage>
{
    public SessionEventsChangedEventMessage? Message { get; set; }

    public SessionEventsChangedEvent()
    {
    }

    public SessionEventsChangedEvent(SessionEventsChangedEventMessage message)
    {
        this.Message = message;
    }
}
