// Stands in for CommunityToolkit.Maui.Behaviors.StatusBarBehavior of CommunityToolkit.Maui (not served here):
// it keeps the colour and style, which the phone stand-in reads from the shown page's or Shell's Behaviors.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Behaviors;

public class StatusBarBehavior : Behavior<Page>
{
    public static readonly BindableProperty StatusBarColorProperty =
        BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Transparent);

    public static readonly BindableProperty StatusBarStyleProperty =
        BindableProperty.Create(nameof(StatusBarStyle), typeof(StatusBarStyle), typeof(StatusBarBehavior), StatusBarStyle.Default);

    public Color StatusBarColor
    {
        get => (Color)GetValue(StatusBarColorProperty);
        set => SetValue(StatusBarColorProperty, value);
    }

    public StatusBarStyle StatusBarStyle
    {
        get => (StatusBarStyle)GetValue(StatusBarStyleProperty);
        set => SetValue(StatusBarStyleProperty, value);
    }

    private Application _app;

    // An AppThemeBinding on a behaviour (no Element, so outside the resource tree) is applied once;
    // applying the bindings again when the theme changes keeps the colour in step with the theme.
    protected override void OnAttachedTo(Page bindable)
    {
        base.OnAttachedTo(bindable);
        _app = Application.Current;
        if (_app != null)
        {
            _app.RequestedThemeChanged += OnThemeChanged;
        }
    }

    protected override void OnDetachingFrom(Page bindable)
    {
        if (_app != null)
        {
            _app.RequestedThemeChanged -= OnThemeChanged;
            _app = null;
        }
        base.OnDetachingFrom(bindable);
    }

    private void OnThemeChanged(object sender, AppThemeChangedEventArgs e) => ApplyBindings();
}
