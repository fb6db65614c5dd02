// Stands in for ImageCropper.Maui.ImageCropper of ImageCropper.Maui (not served here):
// there is no cropping screen, so Show hands the picked photo to Success uncropped.
namespace ImageCropper.Maui;

public class ImageCropper
{
    public enum CropShapeType
    {
        Rectangle,
        Oval
    }

    public string PageTitle { get; set; }
    public int AspectRatioX { get; set; }
    public int AspectRatioY { get; set; }
    public CropShapeType CropShape { get; set; } = CropShapeType.Rectangle;
    public string TakePhotoTitle { get; set; }
    public string CancelButtonTitle { get; set; }

    /// <summary>Called with the path of the cropped image file.</summary>
    public Action<string> Success { get; set; }

    /// <summary>Crops the photo at imagePath over page; here the photo itself is the result.</summary>
    public void Show(Page page, string imagePath = null)
    {
        ArgumentNullException.ThrowIfNull(page);
        if (string.IsNullOrEmpty(imagePath))
        {
            throw new ArgumentException("A photo to crop is needed.", nameof(imagePath));
        }
        Success?.Invoke(imagePath);
    }
}
