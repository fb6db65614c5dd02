/*
 * Builds an image viewer from a list of URLs: a large carousel sits above a horizontal strip of
 * thumbnails. Both views show the same ImageModel list, so an index in one is the same item in the
 * other. Tapping a thumbnail moves the carousel to that index. Each carousel position change
 * updates SelectedImage and scrolls the strip to match.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CatalogosMovil.Components
{
    public class CarouselComponent
    {
        public StackLayout CreateCarousel(List<string> imageUrls)
        {
            // The view model wraps each URL once, and both ItemsSource assignments below share
            // that one Images list.
            var viewModel = new CarouselViewModel(imageUrls);

            var carouselView = new CarouselView
            {
                ItemsSource = viewModel.Images,
                ItemTemplate = new DataTemplate(() =>
                {
                    var image = new Image { Aspect = Aspect.AspectFit };
                    image.Margin = new Thickness(5);
                    image.SetBinding(Image.SourceProperty, "ImageUrl");
                    return image;
                }),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 450
            };

            var collectionView = new CollectionView
            {
                ItemsSource = viewModel.Images,
                SelectionMode = SelectionMode.Single,

                ItemTemplate = new DataTemplate(() =>
                {
                    var image = new Image { Aspect = Aspect.AspectFit, HeightRequest = 95, WidthRequest = 70 };
                    image.SetBinding(Image.SourceProperty, "ImageUrl");
                    var frame = new Frame
                    {
                        Padding = 3,
                        HasShadow = false,
                        HeightRequest = 90,
                        WidthRequest = 50,
                        BorderColor = Colors.Transparent,
                        Content = image,
                    };

                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                        // Each thumbnail frame's BindingContext is its ImageModel, and IndexOf
                        // finds it by reference. For example, tapping the third thumbnail gives
                        // index 2 and moves the carousel to position 2, which raises
                        // PositionChanged below.
                        var imageModel = (s as Frame).BindingContext as ImageModel;
                        var index = viewModel.Images.IndexOf(imageModel);
                        carouselView.Position = index;
                    };
                    frame.GestureRecognizers.Add(tapGestureRecognizer);

                    return frame;
                }),
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
                {
                    ItemSpacing = 5
                },
                HeightRequest = 80,
                WidthRequest =300,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                 HorizontalOptions = LayoutOptions.Center
            };

            // This handler runs for taps and for swipes alike, so SelectedImage always follows the
            // visible image.
            carouselView.PositionChanged += (sender, e) =>
            {
                viewModel.SelectedImage = viewModel.Images[e.CurrentPosition];
                // ScrollToPosition.Start aligns the current thumbnail with the strip's leading
                // edge, so the thumbnail for position 4 scrolls to the left end if the strip can
                // scroll that far.
                collectionView.ScrollTo(e.CurrentPosition, position: ScrollToPosition.Start, animate: true);
            };

            var carouselContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { carouselView, collectionView },
                HorizontalOptions = LayoutOptions.FillAndExpand,


            };

            return carouselContainer;
        }
    }

    /// <summary>
    /// Holds the items both views bind to and the image currently shown.
    /// </summary>
    public class CarouselViewModel
    {
        public List<ImageModel> Images { get; set; }
        public ImageModel SelectedImage { get; set; }

        public CarouselViewModel(List<string> imageUrls)
        {
            Images = new List<ImageModel>();
            // The list keeps the order of the URLs, and a duplicate URL becomes a separate item
            // with its own position.
            foreach (var url in imageUrls)
            {
                Images.Add(new ImageModel { ImageUrl = url });
            }
            // An empty URL list leaves SelectedImage null and both views empty.
            SelectedImage = Images.Count > 0 ? Images[0] : null;
        }
    }

    public class ImageModel
    {
        public string ImageUrl { get; set; }
    }
}
