/*
 * A MAUI page that downloads notices from a remote API, keeps those allowed by the stored login
 * state, and shows them in a list, or shows an offline view with a retry button. OnAppearing calls
 * Paint. Paint checks connectivity, calls LoadData synchronously, and then, on the main thread,
 * swaps Content to an empty-state label, the list's own layout, or the offline layout.
 * Pull-to-refresh goes through Refresh, which calls LoadData again. Tapping a notice shows its
 * message and, when the message holds a URL, offers to open that link.
 */
using System;
using System.Net;
using System.Windows.Input;
using System.Text.RegularExpressions;

using Controls.UserDialogs.Maui;

using CatalogosMovil.Models;
using CatalogosMovil.Services.Sqlite;
using CatalogosMovil.Helpers;

using Newtonsoft.Json.Linq;
using System.Text;

namespace CatalogosMovil.Views;

public partial class Notifications : ContentPage
{
    /// <summary>
    /// LoadData reads the "Login" setting through this instance and creates a second instance to
    /// read "User".
    /// </summary>
    SqliteServiceSettings settings = new SqliteServiceSettings();
    /// <summary>
    /// Sent as the X-App-API-Key header on every notifications request.
    /// </summary>
    private string APP_KEY = new HelperFunctions().APP_KEY;

    public Notifications()
    {
        InitializeComponent();
        Visual = VisualMarker.Default;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Because Paint runs on every appearance, notices are fetched again each time the page
        // comes back into view.
        Paint();
    }

    public void Paint()
    {
        this.SetDynamicResource(BackgroundColorProperty, "SecondaryBackground");
        this.Title = "Notificaciones";

        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            // LoadData downloads on the calling thread and returns only when the response has been
            // read or the request has failed.
            var data = LoadData();

            if (data.Count == 0)
            {
                Label emptyView = new Label
                {
                    Text = "No hay nuevas notificaciones",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                // Setting Content replaces the StackLayout that holds listView until notices arrive.
                MainThread.BeginInvokeOnMainThread(new Action(() =>
                {
                    Content = emptyView;
                }));
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(new Action(() =>
                {
                    // An earlier empty or offline paint may have replaced Content, so the list's
                    // parent layout is put back before the new items are bound.
                    Content = (View)listView.Parent;
                    listView.ItemsSource = data;
                }));
            }
        }
        else
        {
            Label emptyView = new Label
            {
                Text = "No hay conexión",
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Button actualizar = new Button
            {
                Text = "Reintentar",
                TextColor = Colors.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };

            actualizar.Clicked += (s, e) =>
            {
                // Repaints this page in place, so a single Notifications page stays on the stack.
                Paint();
            };

            StackLayout stackLayout = new StackLayout { };

            stackLayout.Children.Add(emptyView);
            stackLayout.Children.Add(actualizar);

            MainThread.BeginInvokeOnMainThread(new Action(() =>
            {

                this.Content = stackLayout;
                // The alert is not awaited, so it appears over the offline layout once that layout
                // is set.
                UserDialogs.Instance.AlertAsync("Conectate a internet y vuelve a intentarlo.", "Sin conexión", "Ok");
            }));
        }

        // The command is reassigned on every Paint, in both the online and offline branches, and
        // replaces the previous one.
        this.listView.RefreshCommand = new Command(async () =>
        {
            listView.IsRefreshing = true;
            await Refresh();
            listView.IsRefreshing = false;
        });
    }

    public async Task<bool> Refresh()
    {
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            // ItemsSource is set to null before the new list is assigned, so the ListView drops
            // its old rows before binding the new data.
            listView.ItemsSource = null;
            listView.ItemsSource = LoadData();
        }
        else
        {
            await UserDialogs.Instance.AlertAsync("Conectate a internet y vuelve a intentarlo.", "Sin conexión", "Ok");
        }

        // The result is always true and only tells the caller that the refresh has finished.
        return true;
    }

    private List<Notification> LoadData()
    {

        var login = settings.GetSetting("Login");

        var notification = new List<Notification>();

        using (WebClient client = new WebClient())
        {
            // A missing or empty "User" setting falls back to "public" as the afiliado query
            // value.
            string myAffiliate = new SqliteServiceSettings().GetSettingText("User");

            if (myAffiliate == null || myAffiliate == "")
            {
                myAffiliate = "public";
            }

            client.Encoding = System.Text.Encoding.UTF8;
            client.Headers.Add("X-App-API-Key", APP_KEY);
            string result;
            try
            {
                result = client.DownloadString($"https://api.catalog-service.example/api2/Notifications/getNotifications?afiliado={myAffiliate}");
            }
            catch (WebException)
            {
                // A request that fails gets the no-connection alert and an empty list.
                UserDialogs.Instance.Alert("Conectate a internet y vuelve a intentarlo.", "Sin conexión", "Ok");
                return notification;
            }

            // A response of "Object not found", or a bare null, yields an empty list.
            if (!result.Contains("Object not found") && result.Trim() != "null")
            {
                // The body must be a JSON array whose elements each carry CreatedAt, Publica, Id,
                // Title and Message.
                JArray jsonObject = JArray.Parse(result);
                foreach (var json in jsonObject)
                {
                    // CreatedAt is split on spaces and needs at least four tokens: the date, the
                    // time, and two trailing tokens that are appended unchanged. Fewer tokens
                    // cause an IndexOutOfRangeException that is not caught.
                    string[] date = json["CreatedAt"].ToString().Split(' ');
                    string[] dateParts = date[0].Split('/');
                    string[] timeParts = date[1].Split(':');
                    // The date token is read as day/month/year, so parts [2], [1] and [0] become
                    // year, month and day. The time is left out and then rebuilt as hours:minutes
                    // from timeParts. The month abbreviation produced by "MMM" follows the current
                    // culture.
                    DateTime dt = new DateTime(Convert.ToInt32(dateParts[2]), Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[0]));

                    // Notices with Publica set to true are added only when the stored login status
                    // equals Supervised. All other notices are always added.
                    if ((bool)json["Publica"])
                    {
                        if (login != null && login.Status == (int)ConnectionStates.Supervised)
                        {
                            notification.Add(new Notification
                            {
                                Id = Convert.ToInt32(json["Id"].ToString()),
                                Title = json["Title"].ToString(),
                                Message = json["Message"].ToString(),
                                CreatedAt = dt.ToString("dd MMM yyy") + " " + timeParts[0] + ":" + timeParts[1] + " " + date[2] + " " + date[3]
                            });
                        }
                    }
                    else
                    {
                        notification.Add(new Notification
                        {
                            Id = Convert.ToInt32(json["Id"].ToString()),
                            Title = json["Title"].ToString(),
                            Message = json["Message"].ToString(),
                            CreatedAt = dt.ToString("dd MMM yyy") + " " + timeParts[0] + ":" + timeParts[1] + " " + date[2] + " " + date[3]
                        });
                    }
                }
            }
        }

        return notification;
    }

    async void listView_ItemTapped(object sender, Microsoft.Maui.Controls.ItemTappedEventArgs e)
    {
        var item = (Notification)e.Item;

        string url = String.Empty;

        ConfirmConfig confirm = new ConfirmConfig();

        Regex regexMatches = new Regex(@"((http|https):\/\/)(www\.)?[-a-zA-Z0-9@:%._\+~#=]{1,256}\.[a-zA-Z0-9()]{1,6}\b([-a-zA-Z0-9()@:%_\+.~#?&//=]*)");

        if (regexMatches.IsMatch(item.Message))
        {
            // Only the first URL found in the message is offered.
            var match = regexMatches.Match(item.Message);

            url = match.Value;
            confirm.Title = item.Title;
            confirm.Message = item.Message + "\n\n¿Desea ir al siguiente enlace?\n" + url;
            confirm.OkText = "Sí";
            confirm.CancelText = "No";
            confirm.BackgroundColor = Colors.Gray;

            bool result = await UserDialogs.Instance.ConfirmAsync(confirm);

            if (result)
            {
                if (!url.Contains("http"))
                {
                    url = "https://" + url;
                }
                // Launcher hands the URI to the system, which opens it outside the app.
                await Launcher.OpenAsync(new Uri(url));
            }
        }
        else
        {
            // A message without a URL is shown as a plain alert with no link prompt.
            await UserDialogs.Instance.AlertAsync(item.Message, item.Title, "Ok");
        }
    }
}
