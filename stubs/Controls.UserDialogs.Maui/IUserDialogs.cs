// Stands in for Controls.UserDialogs.Maui.IUserDialogs of Controls.UserDialogs.Maui (not served here).
namespace Controls.UserDialogs.Maui;

/// <summary>The dialogs the app shows: alerts, confirms and the loading indicator.</summary>
public interface IUserDialogs
{
    IDisposable Alert(string message, string title = null, string okText = null, Action onOk = null);
    Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
    Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
    void ShowLoading(string title = null);
    IDisposable Loading(string title = null);
    void HideHud();
}
