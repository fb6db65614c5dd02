// Stands in for Controls.UserDialogs.Maui.ConfirmConfig of Controls.UserDialogs.Maui (not served here).
namespace Controls.UserDialogs.Maui;

/// <summary>What a confirm dialog shows.</summary>
public class ConfirmConfig
{
    public string Title { get; set; }
    public string Message { get; set; }
    public string OkText { get; set; } = "Ok";
    public string CancelText { get; set; } = "Cancel";
    public Color BackgroundColor { get; set; }
}
