// Stands in for CommunityToolkit.Maui.Core.StatusBarStyle of CommunityToolkit.Maui (not served here).
namespace CommunityToolkit.Maui.Core;

/// <summary>Colour of the status bar's icons and text.</summary>
public enum StatusBarStyle
{
    Default,
    LightContent,
    DarkContent
}
