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
        /// Each non-null string value adds another Navigated handler, and the handler writes
        /// CurrentUrl again, so handlers pile up with every page visited.
        /// </summary>
        private static void OnCurrentUrlChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var webView = bindable as CustomWebView;
            if (webView != null && newValue is string)
            {
                webView.Navigated += (sender, e) =>
                {
                    webView.CurrentUrl = e.Url;
                };
            }
        }
    }
}
