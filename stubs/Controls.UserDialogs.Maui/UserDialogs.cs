// Stands in for Controls.UserDialogs.Maui.UserDialogs of Controls.UserDialogs.Maui (not served here):
// every dialog is handed to the phone stand-in through Shown, and the phone answers open ones with Answer.
namespace Controls.UserDialogs.Maui;

public class UserDialogs : IUserDialogs
{
    public static IUserDialogs Instance { get; } = new UserDialogs();

    /// <summary>Phone side: "alert: {title}: {message}", "confirm: {title}: {message} [{okText}/{cancelText}]",
    /// "loading: {text}", "loading hidden".</summary>
    public static event Action<string> Shown;

    // Dialogs waiting for the user, oldest first. Each completes with the user's answer.
    private static readonly object Gate = new();
    private static readonly List<Action<bool>> Open = new();
    private static string _loading;

    /// <summary>Phone side: the user answers the oldest open dialog (ok or cancel). False if none is open.</summary>
    public static bool Answer(bool ok)
    {
        Action<bool> complete;
        lock (Gate)
        {
            if (Open.Count == 0)
            {
                return false;
            }
            complete = Open[0];
            Open.RemoveAt(0);
        }
        complete(ok);
        return true;
    }

    /// <summary>Phone side: the text of the loading indicator on screen, or null.</summary>
    public static string LoadingText
    {
        get { lock (Gate) { return _loading; } }
    }

    public IDisposable Alert(string message, string title = null, string okText = null, Action onOk = null)
    {
        Shown?.Invoke($"alert: {title}: {message}");
        if (onOk == null)
        {
            return new Closer(() => { });
        }
        // An alert with a callback waits for the user like AlertAsync does.
        Action<bool> complete = _ => onOk();
        Enqueue(complete);
        return new Closer(() => Remove(complete));
    }

    public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
    {
        Shown?.Invoke($"alert: {title}: {message}");
        return Wait(cancelToken);
    }

    public async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
    {
        Shown?.Invoke($"confirm: {config.Title}: {config.Message} [{config.OkText}/{config.CancelText}]");
        return await Wait(cancelToken);
    }

    public void ShowLoading(string title = null)
    {
        lock (Gate)
        {
            _loading = title ?? "";
        }
        Shown?.Invoke($"loading: {title}");
    }

    public IDisposable Loading(string title = null)
    {
        ShowLoading(title);
        return new Closer(HideHud);
    }

    public void HideHud()
    {
        lock (Gate)
        {
            if (_loading == null)
            {
                return;
            }
            _loading = null;
        }
        Shown?.Invoke("loading hidden");
    }

    private static Task<bool> Wait(CancellationToken? cancelToken)
    {
        // Continuations run off the phone's thread; the app's code after await goes on by itself.
        var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        Action<bool> complete = ok => answer.TrySetResult(ok);
        Enqueue(complete);
        if (cancelToken is CancellationToken token && token.CanBeCanceled)
        {
            token.Register(() =>
            {
                Remove(complete);
                answer.TrySetCanceled(token);
            });
        }
        return answer.Task;
    }

    private static void Enqueue(Action<bool> complete)
    {
        lock (Gate)
        {
            Open.Add(complete);
        }
    }

    private static void Remove(Action<bool> complete)
    {
        lock (Gate)
        {
            Open.Remove(complete);
        }
    }

    private sealed class Closer(Action close) : IDisposable
    {
        private int _closed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _closed, 1) == 0)
            {
                close();
            }
        }
    }
}
