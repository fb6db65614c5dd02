/*
 * Code-behind for a MAUI page that builds its compiled XAML, then ties its background to a shared
 * resource.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CatalogosMovil.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contact : ContentPage
    {
        public Contact()
        {
            InitializeComponent();
            // The dynamic link means replacing the resource value later recolors the page without
            // rebuilding it.
            SetDynamicResource(BackgroundColorProperty, "backgroundColor");
        }
    }
}
