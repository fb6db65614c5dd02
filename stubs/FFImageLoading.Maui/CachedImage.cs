// Stands in for FFImageLoading.Maui.CachedImage of FFImageLoading.Maui (not served here): a plain MAUI Image.
namespace FFImageLoading.Maui;

/// <summary>An Image; the caching and animated-GIF playback of the real control are left out.</summary>
public class CachedImage : Image
{
}
