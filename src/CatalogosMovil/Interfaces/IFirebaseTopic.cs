/*
 * Declares subscribing to and unsubscribing from a named topic, neither returning anything.
 */
namespace CatalogosMovil.Interfaces
{
    public interface IFirebaseTopic
    {
        void SubscribeToTopic(string topic);
        void UnSubscribeToTopic(string topic);
    }
}
