// Stands in for Firebase.Messaging.FirebaseMessaging (Firebase messaging of the Android bindings):
// the phone's push registration, which keeps the subscribed topics for the phone stand-in to show.
namespace Firebase.Messaging;

public class FirebaseMessaging
{
    public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

    /// <summary>Phone side: "subscribed: {topic}" / "unsubscribed: {topic}".</summary>
    public static event Action<string> Shown;

    private readonly object _gate = new();
    private readonly List<string> _topics = new();

    /// <summary>Phone side: the topics subscribed to, in the order first subscribed.</summary>
    public IReadOnlyCollection<string> Topics
    {
        get { lock (_gate) { return _topics.ToArray(); } }
    }

    public void SubscribeToTopic(string topic)
    {
        ArgumentException.ThrowIfNullOrEmpty(topic);
        lock (_gate)
        {
            if (!_topics.Contains(topic))
            {
                _topics.Add(topic);
            }
        }
        Shown?.Invoke($"subscribed: {topic}");
    }

    public void UnsubscribeFromTopic(string topic)
    {
        ArgumentException.ThrowIfNullOrEmpty(topic);
        lock (_gate)
        {
            _topics.Remove(topic);
        }
        Shown?.Invoke($"unsubscribed: {topic}");
    }
}
