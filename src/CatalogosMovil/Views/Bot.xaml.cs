/*
 * Builds a chat page entirely in code: a scrollable column of message bubbles above a gray bottom
 * bar with a text entry and a send image. Pressing return or tapping the image calls
 * Entry_Completed, which shows the user's text as a right-aligned black bubble, clears the entry
 * and runs BotResponseAsync on a background task. BotResponseAsync asks BotService for an intent
 * token and, for each card or text message in it, shows a typing animation, waits two seconds,
 * then adds a left-aligned white bubble and removes that animation. Every change to the chat is
 * queued onto the main thread. Fallback intents also send the query text to a remote endpoint with
 * an app key header, and without internet a fixed apology bubble is shown instead.
 */
using CatalogosMovil.Helpers;
using CatalogosMovil.Services;
using Controls.UserDialogs.Maui;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;

namespace CatalogosMovil.Views;

public partial class Bot : ContentPage
{
    /// <summary>
    /// Read once when the page is built; sent as the X-App-API-Key header by
    /// InsertUnknownIntentAsync.
    /// </summary>
    string APP_KEY = new HelperFunctions().APP_KEY;
    /// <summary>
    /// Shared by the constructor and Entry_Completed: the constructor wires its events, and
    /// Entry_Completed reads and clears its text.
    /// </summary>
    Entry entry = new Entry();
    /// <summary>
    /// Receives every bubble, welcome message and typing animation, and is the content of
    /// scrollView, which the response code scrolls to its end after each change.
    /// </summary>
    StackLayout chat = new StackLayout();
    ScrollView scrollView = new ScrollView();
    BotService botService = new BotService();
    /// <summary>
    /// Static, so every page and every RandomString call draw from the same generator.
    /// </summary>
    private static Random random = new Random();
    /// <summary>
    /// Static and shared by all instances of this page, so header changes made in
    /// InsertUnknownIntentAsync apply to every later request through it.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();

    /// <summary>
    /// The layout is built in code, and assigning this.Content at the end replaces whatever content
    /// InitializeComponent set, so the code-built layout is what appears.
    /// </summary>
    public Bot()
    {
        this.BackgroundColor = Colors.White;
        Title = "Asistente Virtual";
        this.Visual = VisualMarker.Default;
        // The gray bar pinned to the bottom of the page that holds the input row.
        StackLayout absoluteEntry = new StackLayout();
        // crear un StackLayout
        Frame container = new Frame();

        // layoutXY is the horizontal row holding the entry and the send image; stackLayout is the
        // page root stacking the chat above the bar.
        StackLayout layoutXY = new StackLayout();
        StackLayout stackLayout = new StackLayout();



        entry.Placeholder = "Haz tu consulta";

        //container es el que contiene el entry
        container.HeightRequest = 20;
        container.Content = entry;
        container.BackgroundColor = Colors.White;

        entry.HeightRequest = 40;
        entry.WidthRequest = 300;
        entry.Visual = VisualMarker.Default;
        entry.BackgroundColor = Colors.White;

        entry.TextColor = Colors.Black;

        // Chat keyboard type for conversational input.
        entry.Keyboard = Keyboard.Chat;



        #region event handler
        // Return key path. Null or empty text is ignored, but whitespace-only text such as a
        // single space passes the check and is sent.
        entry.Completed += async (s, e) =>
        {
            if (entry.Text != "" && entry.Text != null)
            {
                await Entry_Completed();
            }
        };
        #endregion event handler



        // FillAndExpand lets the scroll area take the height left above the bottom bar.
        scrollView.Content = chat;
        scrollView.VerticalOptions = LayoutOptions.FillAndExpand;
        InitializeComponent();


        // mensaje inicial del chat
        StackLayout layout = new StackLayout();
        // Welcome bubble: centered white text on a black square-cornered frame, always the first
        // child of chat.
        layout.Children.Add(
            new Label
            {
                Text = "Bienvenido/a soy el asistente virtual de Lumora, escribeme tus preguntas en el siguiente chat.",
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Colors.White
            }
        );

        Frame primeraBurbuja = new Frame();
        primeraBurbuja.CornerRadius = 0;
        primeraBurbuja.BackgroundColor = Colors.Black;
        primeraBurbuja.Content = layout;
        chat.Children.Add(primeraBurbuja);



        #region entry

        // Crear la imagen del icono de enviar
        Image image = new Image
        {
            Source = "send.png",
            WidthRequest = 25,
            HeightRequest = 25
        };

        #region El TapGestureRecognizer es utilizado para detectar los toques en la imagen
        // Send image path, with the same null/empty check as the Completed handler, so both paths
        // reach Entry_Completed only with text.
        var sendTapGestureRecognizer = new TapGestureRecognizer();
        sendTapGestureRecognizer.Tapped += async (s, e) =>
        {
            if (entry.Text != "" && entry.Text != null)
            {
                await Entry_Completed();
            }
        };
        image.GestureRecognizers.Add(sendTapGestureRecognizer);
        #endregion


        #endregion entry

        // VerticalOptions End keeps the bar at the bottom of the root layout.
        absoluteEntry.Padding = 10;
        absoluteEntry.VerticalOptions = LayoutOptions.End;
        absoluteEntry.HorizontalOptions = LayoutOptions.Fill;


        layoutXY.Orientation = StackOrientation.Horizontal;
        absoluteEntry.BackgroundColor = Colors.LightGray;

        layoutXY.Children.Add(entry);
        layoutXY.Children.Add(image);
        absoluteEntry.Children.Add(layoutXY);
        layoutXY.HorizontalOptions = LayoutOptions.Center;

        stackLayout.Children.Add(scrollView);
        stackLayout.Children.Add(absoluteEntry);
        this.Content = stackLayout;


    }

    /// <summary>
    /// The bubble is built off the UI and queued to the main thread together with clearing the
    /// entry. Task.Run unwraps the async lambda, so awaiting it waits until BotResponseAsync has
    /// finished; with two reply messages that is at least about four seconds of delays.
    /// </summary>
    private async Task Entry_Completed()
    {


        // Captured now because the entry is cleared later, inside the queued main-thread callback.
        string entryText = entry.Text;

        Frame frame = new Frame();
        frame.HorizontalOptions = LayoutOptions.End;
        frame.BackgroundColor = Colors.Black;
        frame.Padding = 10;
        // 20 units on left and right and 5 below, matching the bot bubbles.
        frame.Margin = new Thickness(20, 0, 20, 5);

        frame.Content = new Label()
        {
            Text = entryText,
            TextColor = Colors.White,
        };
        // Queued and not awaited, so the bubble can appear after this method has moved on to the
        // response.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            chat.Children.Add(frame);
            entry.Text = "";

        });


        await Task.Run(() => BotResponseAsync(entryText));

    }



    /// <summary>
    /// Runs on a thread-pool thread, so every chat change is sent through BeginInvokeOnMainThread.
    /// Replies are shown one after another, each after its own two-second delay.
    /// </summary>
    private async Task BotResponseAsync(string text)
    {
        try
        {
            // Only full Internet access counts; states such as ConstrainedInternet or Local take
            // the offline branch.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // A null result ends the method with no bubble shown.
                JToken? intent = await botService.GetBotResponseAsync(text);
                if (intent != null)
                {
                    // Fallback queries are recorded remotely first, and then the fallback's own
                    // messages are still rendered below.
                    if (intent["Intent"]["DisplayName"].ToString() == "Default Fallback Intent")
                    {
                        await InsertUnknownIntentAsync(text);

                    }

                    // The mode is decided from the first message alone: if its Card has any
                    // entries, every message is rendered as a card; otherwise every message is
                    // read through Text.Text_.
                    if (intent["FulfillmentMessages"][0]["Card"].Count() != 0)
                    {
                        foreach (var item in intent["FulfillmentMessages"])
                        {
                            // Card fields read below: ImageUri, Title, Subtitle and Buttons.
                            var card = item["Card"];
                            var typing = new FFImageLoading.Maui.CachedImage()
                            {
                                Source = "https://snoopgame.com/wp-content/uploads/2019/08/dots.gif"
                            };
                            // Animation is added before the delay so it shows while the bubble
                            // waits; each message creates its own instance, which the later
                            // callback removes.
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                chat.Children.Add(typing);

                                await scrollView.ScrollToAsync(chat, ScrollToPosition.End, false);
                            });
                            var iconFamily = "";

                            // Two seconds per message, run in sequence: three cards take about six
                            // seconds before the last one appears.
                            await Task.Delay(2000);
                            Frame frame = new Frame();
                            // Font family name for the icon label differs between iOS and the
                            // other platforms.
                            if (DeviceInfo.Platform == DevicePlatform.iOS)
                            {
                                iconFamily = "FontAwesome5Free-Solid";
                            }
                            else
                            {
                                iconFamily = "FontAwesome5Solid.otf#Regular";
                            }
                            var stack = new StackLayout();
                            // Negative margins of 15 on left, top and right pull the image past
                            // the frame's padding of 10 so it reaches the frame edges.
                            stack.Children.Add(new Image { Source = card["ImageUri"].ToString(), Margin = new Thickness(-15, -15, -15, 0) });
                            stack.Children.Add(new Label { Text = card["Title"].ToString(), FontSize = 20, FontAttributes = FontAttributes.Bold });
                            stack.Children.Add(new Label { Text = card["Subtitle"].ToString() });
                            // Only the first button is used: its Text becomes the label and its
                            // Postback is opened on tap. Only the icon carries the tap recognizer,
                            // not the text.
                            if (card["Buttons"].Count() != 0)
                            {
                                var openBrowserLayout = new StackLayout();
                                var openBrowserIcon = new Label();
                                var openBrowserText = new Label();

                                openBrowserLayout.Orientation = StackOrientation.Horizontal;
                                openBrowserLayout.Margin = new Thickness(0, 5, 0, 0);
                                openBrowserIcon.Text = "\uf35d";
                                openBrowserIcon.FontFamily = iconFamily;

                                var ViewGestureRecognizer = new TapGestureRecognizer();
                                ViewGestureRecognizer.Tapped += (s, e) =>
                                {
                                    // The URI is built when the icon is tapped, so a Postback that
                                    // is not a valid absolute URI throws at that moment.
                                    System.Uri uri = new System.Uri(card["Buttons"][0]["Postback"].ToString());
                                    Launcher.OpenAsync(uri);
                                };
                                openBrowserIcon.GestureRecognizers.Add(ViewGestureRecognizer);
                                openBrowserText.Text = card["Buttons"][0]["Text"].ToString();

                                openBrowserLayout.Children.Add(openBrowserIcon);
                                openBrowserLayout.Children.Add(openBrowserText);
                                stack.Children.Add(openBrowserLayout);
                            }
                            frame.HorizontalOptions = LayoutOptions.Start;
                            frame.BackgroundColor = Colors.White;
                            frame.Padding = 10;
                            frame.Margin = new Thickness(20, 0, 20, 5);
                            frame.Content = stack;
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                chat.Children.Add(frame);
                                // Removes the typing animation added for this reply, wherever other
                                // replies have put it in the chat.
                                chat.Children.Remove(typing);
                                await scrollView.ScrollToAsync(chat, ScrollToPosition.End, false);
                            });
                        }
                    }
                    else
                    {
                        // Each string in each message's Text_ array becomes its own bubble with
                        // its own typing animation and delay.
                        foreach (var item in intent["FulfillmentMessages"])
                        {
                            foreach (var message in item["Text"]["Text_"])
                            {

                                var typing = new FFImageLoading.Maui.CachedImage()
                                {
                                    Source = "https://snoopgame.com/wp-content/uploads/2019/08/dots.gif"
                                };
                                MainThread.BeginInvokeOnMainThread(async () =>
                                {
                                    chat.Children.Add(typing);

                                    await scrollView.ScrollToAsync(chat, ScrollToPosition.End, false);
                                });


                                var formattedString = new FormattedString();
                                //Si se encuentra un link 
                                //Separar el mensaje por cada palabra agregrando una secuencia de if y else donde, si es un link lo convierta a un spam con texto "click aquí"
                                string pattern = @"https?:\/\/(www\.)?[-a-zA-Z0-9@:%._\+~#=]{1,256}\.[a-zA-Z0-9()]{1,6}\b([-a-zA-Z0-9()@:%_\+.~#?&//=]*)";
                                var regex = new Regex(pattern);
                                var alreadyMatch = false;
                                if (regex.IsMatch(message.ToString()))
                                {
                                    var split = message.ToString().Split(' ');
                                    for (int i = 0; i < split.Length; i++)
                                    {
                                        // Declared inside the loop, so each link's tap handler
                                        // captures its own word rather than the last one.
                                        var word = split[i];
                                        foreach (Match mat in regex.Matches(message.ToString()))
                                        {
                                            if (word == mat.Value)
                                            {
                                                alreadyMatch = true;
                                            }
                                        }
                                        // A matched word is replaced by the bold, underlined, blue
                                        // text "click aquí " whose tap opens the word as a URI.
                                        if (alreadyMatch)
                                        {

                                            var ViewGestureRecognizer = new TapGestureRecognizer();
                                            ViewGestureRecognizer.Tapped += (s, e) =>
                                            {
                                                System.Uri uri = new System.Uri(word);
                                                Launcher.OpenAsync(uri);
                                            };
                                            var iconFamily = "";
                                            formattedString.Spans.Add(new Span { FontFamily = iconFamily, Text = "click aquí ", FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue, TextDecorations = TextDecorations.Underline, GestureRecognizers = { ViewGestureRecognizer } });

                                        }
                                        else
                                        {
                                            // The space removed by Split is added back after each
                                            // plain word.
                                            formattedString.Spans.Add(new Span { Text = word + " ", TextColor = Colors.Black });
                                        }
                                        // Reset so the next word is judged on its own matches.
                                        alreadyMatch = false;
                                    }
                                }
                                else
                                {
                                    // With no link anywhere, the whole message becomes a single
                                    // black span with its spacing untouched.
                                    formattedString.Spans.Add(new Span { Text = message.ToString(), TextColor = Colors.Black });
                                }


                                await Task.Delay(2000);
                                Frame frame = new Frame();
                                StackLayout stack = new StackLayout();
                                Label label = new Label();
                                label.FormattedText = formattedString;
                                stack.Children.Add(label);
                                frame.HorizontalOptions = LayoutOptions.Start;
                                frame.BackgroundColor = Colors.White;
                                frame.Padding = 10;
                                frame.Margin = new Thickness(20, 0, 20, 5);
                                frame.Content = stack;
                                MainThread.BeginInvokeOnMainThread(async () =>
                                {
                                    chat.Children.Add(frame);
                                    // Same removal as for cards: this message's own typing animation.
                                    chat.Children.Remove(typing);
                                    await scrollView.ScrollToAsync(chat, ScrollToPosition.End, false);
                                });

                            }
                        }
                    }

                }

            }
            else
            {
                // Offline reply follows the same pattern of animation, two-second wait, then
                // bubble, with a fixed message.
                var typing = new FFImageLoading.Maui.CachedImage()
                {
                    Source = "https://snoopgame.com/wp-content/uploads/2019/08/dots.gif"
                };
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    chat.Children.Add(typing);

                    await scrollView.ScrollToAsync(chat, ScrollToPosition.End, false);
                });
                await Task.Delay(2000);
                Frame frame = new Frame();
                StackLayout stack = new StackLayout();
                Label label = new Label();
                label.Text = "Lo siento, pero no puedo ayudarte si no estas conectado/a a internet.";

                stack.Children.Add(label);
                frame.HorizontalOptions = LayoutOptions.Start;
                frame.BackgroundColor = Colors.White;
                frame.Padding = 10;
                frame.Margin = new Thickness(20, 0, 20, 5);
                frame.Content = stack;

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    chat.Children.Add(frame);
                    // Same removal as for cards: this message's own typing animation.
                    chat.Children.Remove(typing);
                    await scrollView.ScrollToAsync(chat, ScrollToPosition.End, false);
                });
            }

        }
        catch (Exception)
        {

            // Rethrown, so exceptions reach the awaiting Entry_Completed and from there the event
            // handler that called it.
            throw;
        }


    }

    /// <summary>
    /// Offline shows an alert and sends nothing. Otherwise it posts an empty form body with the
    /// text escaped into the query string, null becoming empty. The response status is not checked;
    /// only an exception shows the error alert.
    /// </summary>
    public async Task InsertUnknownIntentAsync(string text)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            UserDialogs.Instance.Alert("Por favor conectese a una red y vuelva a intentarlo", "Sin conexión", "Ok");
            return;
        }
        try
        {
            var formContent = new FormUrlEncodedContent(
            new Dictionary<string, string>());
            // Removing before adding keeps a single header value on the shared client across
            // repeated calls.
            client.DefaultRequestHeaders.Remove("X-App-API-Key");
            client.DefaultRequestHeaders.Add("X-App-API-Key", APP_KEY);
            await client.PostAsync($"https://lumora.example/api2/Bot?text={Uri.EscapeDataString(text ?? "")}", formContent);

        }
        catch
        {
            UserDialogs.Instance.Alert("Ocurrio un error inesperado", "Error", "Ok");
        }
    }

    /// <summary>
    /// Each character is drawn independently from 36 lowercase letters and digits; length 3 gives
    /// something like "k4z", and length 0 gives an empty string. A negative length makes
    /// Enumerable.Repeat throw ArgumentOutOfRangeException.
    /// </summary>
    public static string RandomString(int length)
    {
        return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz0123456789", length)
            .Select(s => s[random.Next(s.Length)]).ToArray());
    }
}
