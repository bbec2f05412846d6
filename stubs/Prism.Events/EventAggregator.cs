// Stand-in for the Prism.Events package (no registry serves it): an in-process event aggregator
// with the members this program calls. Events are really delivered to their subscribers.
namespace Prism.Events;

public enum ThreadOption
{
    PublisherThread,
    UIThread,
    BackgroundThread
}

public class SubscriptionToken
{
}

public interface IEventAggregator
{
    TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
}

public class EventAggregator : IEventAggregator
{
    private readonly Dictionary<Type, EventBase> _events = new();
    private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

    public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
    {
        lock (_events)
        {
            if (!_events.TryGetValue(typeof(TEventType), out var existing))
            {
                existing = new TEventType { UIContext = _uiContext };
                _events[typeof(TEventType)] = existing;
            }
            return (TEventType)existing;
        }
    }
}

public abstract class EventBase
{
    internal SynchronizationContext UIContext { get; set; }
}

public class PubSubEvent<TPayload> : EventBase
{
    private readonly List<(SubscriptionToken Token, Action<TPayload> Action, ThreadOption Option)> _subscriptions = new();

    public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
    {
        var token = new SubscriptionToken();
        lock (_subscriptions)
        {
            _subscriptions.Add((token, action, threadOption));
        }
        return token;
    }

    public void Unsubscribe(SubscriptionToken token)
    {
        lock (_subscriptions)
        {
            _subscriptions.RemoveAll(s => s.Token == token);
        }
    }

    public void Unsubscribe(Action<TPayload> action)
    {
        lock (_subscriptions)
        {
            _subscriptions.RemoveAll(s => s.Action == action);
        }
    }

    public void Publish(TPayload payload)
    {
        List<(SubscriptionToken Token, Action<TPayload> Action, ThreadOption Option)> subscriptions;
        lock (_subscriptions)
        {
            subscriptions = _subscriptions.ToList();
        }

        foreach (var subscription in subscriptions)
        {
            switch (subscription.Option)
            {
                case ThreadOption.UIThread when UIContext != null:
                    UIContext.Post(_ => subscription.Action(payload), null);
                    break;
                case ThreadOption.BackgroundThread:
                    Task.Run(() => subscription.Action(payload));
                    break;
                default:
                    subscription.Action(payload);
                    break;
            }
        }
    }
}
