// Stands in for CommunityToolkit.Maui.Core.IToast of CommunityToolkit.Maui (not served here).
namespace CommunityToolkit.Maui.Core;

/// <summary>A toast made by Toast.Make, shown with Show.</summary>
public interface IToast
{
    Task Show(CancellationToken token = default);
}
