// Stands in for CommunityToolkit.Maui.Core.ToastDuration of CommunityToolkit.Maui (not served here).
namespace CommunityToolkit.Maui.Core;

/// <summary>How long a toast stays on screen.</summary>
public enum ToastDuration
{
    Short,
    Long
}
