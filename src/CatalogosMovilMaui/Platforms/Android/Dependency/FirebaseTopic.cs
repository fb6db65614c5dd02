/*
 * Subscribes the device to Firebase Cloud Messaging topics, or unsubscribes it, by passing the
 * topic name straight to FirebaseMessaging.
 */
using CatalogosMovil.Interfaces;
using Firebase.Messaging;

namespace CatalogosMovilMaui.Platforms.Android.Dependency;

internal class FirebaseTopic : IFirebaseTopic
{
    public void SubscribeToTopic(string topic)
    {
        FirebaseMessaging.Instance.SubscribeToTopic(topic);

    }

    public void UnSubscribeToTopic(string topic)
    {
        FirebaseMessaging.Instance.UnsubscribeFromTopic(topic);
    }
}
