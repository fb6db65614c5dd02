// Stands in for Microsoft.Maui.Controls.MessagingCenter, which MAUI 10 no longer makes public:
// Send delivers to the subscribers of that message whose sender type fits the sender.
namespace Microsoft.Maui.Controls;

public static class MessagingCenter
{
    private sealed record Subscription(WeakReference Subscriber, string Message, Type SenderType, Action<object> Callback, object Source);

    private static readonly object Gate = new();
    private static readonly List<Subscription> Subscriptions = new();

    /// <summary>Delivers message to each live subscriber of it whose TSender is the sender's type or a base
    /// of it (and whose source, if given, is this sender), in the order subscribed.</summary>
    public static void Send<TSender>(TSender sender, string message) where TSender : class
    {
        ArgumentNullException.ThrowIfNull(sender);
        List<Subscription> targets;
        lock (Gate)
        {
            Subscriptions.RemoveAll(s => !s.Subscriber.IsAlive);
            targets = Subscriptions
                .Where(s => s.Message == message && s.SenderType.IsInstanceOfType(sender) && (s.Source == null || ReferenceEquals(s.Source, sender)))
                .ToList();
        }
        foreach (var target in targets)
        {
            target.Callback(sender);
        }
    }

    /// <summary>Calls callback with the sender each time message is sent by a TSender (by source only, when given).
    /// The subscriber is held weakly, as its handle for Unsubscribe.</summary>
    public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
    {
        ArgumentNullException.ThrowIfNull(subscriber);
        ArgumentNullException.ThrowIfNull(callback);
        lock (Gate)
        {
            Subscriptions.Add(new Subscription(new WeakReference(subscriber), message, typeof(TSender), s => callback((TSender)s), source));
        }
    }

    public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
    {
        lock (Gate)
        {
            Subscriptions.RemoveAll(s => s.Message == message && s.SenderType == typeof(TSender) && ReferenceEquals(s.Subscriber.Target, subscriber));
        }
    }
}
