/*
 * Hosts the site full-screen in a web view and decides, for each navigation, whether to let it
 * load, cancel it or switch to another shell route. The Navigating handler applies these URL rules
 * before a page loads. The Navigated handler auto-fills and submits stored credentials on login
 * pages and calls ICookie.GetCookie once the site root has loaded. The two handlers share
 * countLogin and logout: Navigating updates them, and either handler returns the user to the main
 * grid when three login requests have been counted.
 */
using AppNoti;
using CatalogosMovil.Interfaces;
using CatalogosMovil.Services.Sqlite;
using Raltezo.Views.WebViews;
using Newtonsoft.Json;
using System;

namespace CatalogosMovil.Views
{

    public class RaltezoWebViewPage : ContentPage
    {
        #region Private Properties
        RaltezoWebView webView;
        StackLayout stack = new StackLayout();
        bool goToApp;
        /// <summary>
        /// Set when the logout URL is requested and never cleared on this page, so every later
        /// login page that loads sends the user back to the main grid.
        /// </summary>
        bool logout;
        SqliteServiceSettings UserSettings = new SqliteServiceSettings();
        #endregion
        #region Properties
        /// <summary>
        /// Counts requests for the exact login URL. It starts at zero and is reset only when the
        /// sign-up page is requested.
        /// </summary>
        public int countLogin;
        /// <summary>
        /// Every URL rule is built from this origin. IsSiteUrl compares scheme, host and port with
        /// it, and the string rules append paths to it.
        /// </summary>
        string baseUrlSite = "https://raltezo.example";
        #endregion

        public RaltezoWebViewPage()
        {
            // Hiding both shell bars leaves the web view as the whole visible page.
            Shell.SetTabBarIsVisible(this, false);
            Shell.SetNavBarIsVisible(this, false);

            // Configura la WebView
            webView = new RaltezoWebView();
            // Navigating filters requests before they load; Navigated reacts after a page has
            // finished loading.
            webView.Navigating += WebView_Navigating;
            webView.Navigated += WebView_Navigated;
            webView.SizeChanged += WebView_SizeChanged;
            countLogin = 0;


            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                                        {
                                            webView
                                        }

            };

            // Añade la WebView al contenido
            Content = layout;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Cookies are restored only when the NavAfiliate preference is true; with the default
            // false nothing is loaded.
            if (Preferences.Default.Get("NavAfiliate", false))
            {
                DependencyService.Get<ICookie>().LoadCookie(baseUrlSite);

            }
        }
        private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Lower-casing makes the match case-insensitive, so any URL containing "login", such
            // as .../Login?next=x, matches.
            if (e.Url.ToLower().Contains("login2") || e.Url.ToLower().Contains("login"))
            {
                // After three login requests or a logout, the main page is replaced and the shell
                // goes to the main grid. Execution still continues into the auto-login below.
                if (countLogin == 3 || logout)
                {

                    var navPage = new NavigationPage(new Logout(true));
                    Application.Current.MainPage = new AppShell(false, false);
                    await Shell.Current.GoToAsync($"//tabbar/MainGrid");

                }

                var user = UserSettings.GetSetting("Login");
                // Auto-login runs only when a Login setting exists with Status 1 and the page is
                // on the site's own origin.
                if (user != null && IsSiteUrl(e.Url))
                {
                    if (user.Status == 1)
                    {
                        var username = UserSettings.GetSettingText("User");
                        var password = UserSettings.GetSettingText("Password");

                        // JsonConvert.ToString turns each value into a quoted, escaped literal, so
                        // a"b becomes "a\"b" and is placed in the script without extra quotes.
                        username = JsonConvert.ToString(username);
                        password = JsonConvert.ToString(password);
                        // Fills the fields with ids username, password and IsInApp, then submits
                        // formLogin; all four elements must exist on the page.
                        string javascriptCode =
                                $"document.getElementById('username').value = {username};" +
                                $"document.getElementById('password').value = {password};" +
                                $"document.getElementById('IsInApp').value = '1';" +
                                "document.getElementById('formLogin').submit();";

                        // A script failure, such as a missing element, is only written to the
                        // console, and the page stays as loaded.
                        try
                        {
                            await webView.EvaluateJavaScriptAsync(javascriptCode);

                        }
                        catch (Exception ex)
                        {

                            Console.WriteLine("JavaScript execution failed: " + ex.Message);
                        }
                    }
                }


            }
            // Requires an exact match with the trailing slash; the root with a query string does
            // not trigger GetCookie.
            if (e.Url == baseUrlSite + "/")
            {
                DependencyService.Get<ICookie>().GetCookie(baseUrlSite);
            }


        }
        private void WebView_SizeChanged(object sender, EventArgs e)
        {
            AdaptarPosicionamiento();

        }
        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            goToApp = false;

            // While an order, payment or bank-processing page is current, a request leaving the
            // site returns here uncancelled, so payment redirects skip every rule below.
            if (webView.CurrentUrl.Contains(baseUrlSite + "/orden")
                || webView.CurrentUrl.Contains(baseUrlSite + "/comercio/credit_payment_3")
                || webView.CurrentUrl.Contains(baseUrlSite + "/comercio/validando-pago-3D")
                || webView.CurrentUrl.Contains("via.banorte.com")
                || webView.CurrentUrl.Contains("Payment/ProcesingPay")



                )
            {
                if (!e.Url.Contains(baseUrlSite))
                { return; }

            }
            string blank = "about:blank";
            // Fragment changes on the site and about:blank are let through before any rule below is
            // checked.
            if ((e.Url.Contains("#") && IsSiteUrl(e.Url)) || e.Url.StartsWith(blank, StringComparison.OrdinalIgnoreCase))
            {


                return;
            }


            string baseUrlCatalogos = baseUrlSite + "/catalogos/";
            string baseUrlLogout = baseUrlSite + "/logout";
            string baseUrlLogin = baseUrlSite + "/login";
            string baseUrlInscription = baseUrlSite + "/afiliate-a-raltezo";
            string baseUrlApp = "raltezo://com.catalogos.app";
            // Only the exact login URL counts. The third request goes to the main grid but does
            // not cancel this navigation.
            if (e.Url == baseUrlLogin)
            {
                countLogin++;
                if (countLogin == 3)
                {

                    var navPage = new NavigationPage(new Logout(true));
                    Application.Current.MainPage = new AppShell(false, false);
                    await Shell.Current.GoToAsync($"//tabbar/MainGrid");

                }
            }
            if (e.Url == baseUrlLogout)
            {
                goToApp = true;
                logout = true;
                // The logout request itself still loads, because it is on the site and passes the
                // final filter.
                Preferences.Set("SavedCookies", null);
            }

            if (e.Url == baseUrlInscription)
            {
                goToApp = true;
                countLogin = 0;
                // Cancelling keeps the sign-up page out of this web view; it is opened in its own
                // tab instead. It is set before the await, while the platform still reads it.
                e.Cancel = true;
                await Shell.Current.GoToAsync($"//tabbar/AfiliateWebViewPage");


            }
            // The app-scheme link is cancelled and turned into a shell route to the main grid.
            if (e.Url == baseUrlApp)
            {

                e.Cancel = true;

                await Shell.Current.GoToAsync($"//tabbar/MainGrid");

            }
            if (!e.Url.StartsWith(baseUrlCatalogos, StringComparison.OrdinalIgnoreCase)
                 && !IsSiteUrl(e.Url)
                 && !e.Url.StartsWith("https://www.youtube.com", StringComparison.OrdinalIgnoreCase)
                 && !e.Url.StartsWith("https://www.yumpu.com", StringComparison.OrdinalIgnoreCase)
                 && e.Url != baseUrlApp
                 && e.Url != baseUrlInscription
                 )
            {
                e.Cancel = true; // No permitir la navegación
            }



        }

        /// <summary>
        /// Returns false for relative or malformed URLs. Otherwise it requires the same scheme and
        /// port and a case-insensitive host match.
        /// </summary>
        private bool IsSiteUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && Uri.TryCreate(baseUrlSite, UriKind.Absolute, out var site)
                && uri.Scheme == site.Scheme
                && uri.Port == site.Port
                && string.Equals(uri.Host, site.Host, StringComparison.OrdinalIgnoreCase);
        }

        private void OnRegresarClicked(object sender, EventArgs e)
        {
            if (webView.CanGoBack)
            {
                webView.GoBack();
            }
        }
        void AdaptarPosicionamiento()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var orientacion = displayInfo.Orientation;
            var anchoWebview = webView.Width;

            // At 992 or more, padding is left as it is. Below that, on iOS only, the top padding
            // is 0 for a phone in landscape, 360 for a phone in portrait, and 25 for other idioms.
            if (anchoWebview >= 992)
            {
                return;

            }

            if (orientacion == DisplayOrientation.Landscape)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    //Iphone
                    if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                    {
                        stack.Padding = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        stack.Padding = new Thickness(0, 25, 0, 0);
                    }

                }
            }

            else
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    //Iphone
                    if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                    {
                        stack.Padding = new Thickness(0, 360, 0, 0);

                    }
                    else
                    {
                        stack.Padding = new Thickness(0, 25, 0, 0);
                    }
                }
            }


        }

    }
}
