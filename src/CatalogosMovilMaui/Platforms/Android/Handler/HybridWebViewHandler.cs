/*
 * Configures the Android WebView behind the MAUI WebView with pinch zoom but no on-screen buttons,
 * with file access, and with a client that shrinks each loaded page by setting the body's CSS
 * zoom.
 */
using Microsoft.Maui.Handlers;
using Android.Webkit;

namespace CatalogosMovilMaui.Platforms.Android.Handler;

public class HybridWebViewHandler : WebViewHandler
{
    public HybridWebViewHandler()
    {

    }

    protected override void ConnectHandler(global::Android.Webkit.WebView platformView)
    {
        base.ConnectHandler(platformView);

        // BuiltInZoomControls enables pinch zoom; setting DisplayZoomControls to false hides the
        // +/- buttons it would otherwise show.
        platformView.Settings.BuiltInZoomControls = true;
        platformView.Settings.DisplayZoomControls = false;
        platformView.Settings.AllowFileAccess = true;
        platformView.SetWebViewClient(new JavascriptWebViewClient());
    }
}
public class MyWebViewClient : WebViewClient
{
    /// <summary>
    /// Returning true cancels the load in the WebView. Any URL other than the fixed string goes to
    /// an external app through an ACTION_VIEW intent.
    /// </summary>
    public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
    {
        string url = request.Url.ToString();

        if (url != "Your First Request Url")
        {
            // Launch a browser intent
            global::Android.Content.Intent intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView);
            intent.SetData(global::Android.Net.Uri.Parse(url));
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.StartActivity(intent);
            return true;
        }

        // Return false to let the WebView handle the load
        return false;
    }
}
public class JavascriptWebViewClient : WebViewClient
{
    public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
    {
        base.OnPageFinished(view, url);
        // Runs after each finished load, so every new document gets the 0.417 body zoom.
        view.EvaluateJavascript("javascript:document.body.style.zoom=0.417;", null);
    }
}
