// Stands in for Android.Webkit.IValueCallback of the .NET for Android bindings.
namespace Android.Webkit;

/// <summary>Receives the result of an asynchronous cookie operation.</summary>
public interface IValueCallback
{
    void OnReceiveValue(object value);
}
