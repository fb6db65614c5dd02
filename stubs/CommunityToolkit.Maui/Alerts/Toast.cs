// Stands in for CommunityToolkit.Maui.Alerts.Toast of CommunityToolkit.Maui (not served here):
// the toast is handed to the phone stand-in through the Shown event.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts;

public class Toast : IToast
{
    /// <summary>Phone side: raised with the toast's text each time one is shown.</summary>
    public static event Action<string> Shown;

    public string Text { get; private init; }
    public ToastDuration Duration { get; private init; }
    public double TextSize { get; private init; }

    public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
    {
        return new Toast { Text = message, Duration = duration, TextSize = textSize };
    }

    public Task Show(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        Shown?.Invoke(Text);
        return Task.CompletedTask;
    }
}
