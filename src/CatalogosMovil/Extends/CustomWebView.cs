using Microsoft.Maui;
using Microsoft.Maui.Controls;
namespace CatalogosMovil.Extends
{
    /// <summary>
    /// WebView that exposes the address of the last navigated page through a bindable property.
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty CurrentUrlProperty =
           BindableProperty.Create(
               propertyName: "CurrentUrl",
               returnType: typeof(string),
               declaringType: typeof(CustomWebView),
               defaultValue: null,
               defaultBindingMode: BindingMode.OneWay,
               propertyChanged: OnCurrentUrlChanged);

        public string CurrentUrl
        {
            get { return (string)GetValue(CurrentUrlProperty); }
            set { SetValue(CurrentUrlProperty, value); }
        }

        /// <summary>
        /// The first string value adds the Navigated handler that keeps CurrentUrl up to date; later
        /// values, including the ones that handler writes, add none.
        /// </summary>
        private static void OnCurrentUrlChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var webView = bindable as CustomWebView;
            if (webView != null && newValue is string && oldValue == null)
            {
                webView.Navigated += (sender, e) =>
                {
                    webView.CurrentUrl = e.Url;
                };
            }
        }
    }
}
