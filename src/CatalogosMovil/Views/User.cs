/*
 * Builds the profile page in code each time it appears, from values held in the local settings
 * store: name, category badge, contact data, birthday, an avatar, a share link and a QR card, plus
 * a logout button. OnAppearing shows a loading overlay and runs PaintAsync on a worker thread;
 * PaintAsync builds a fresh view tree and assigns it to Content on the main thread. Tapping the
 * camera icon leads to TakePhoto_ClickedAsync or SelectPhoto_ClickedAsync, then to a 1:1 oval
 * cropper whose success handler previews the crop in the shared image field and passes the file to
 * SavePhoto_ClickedAsync. That method uploads the file and hands the server's reply to
 * UserService. Logout blanks the stored user values and replaces the app shell.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Net.Http.Headers;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using CatalogosMovil.Services;
using System.Net;
using System.Net.Http;
using QRCoder;

namespace CatalogosMovil.Views;

public partial class User : ContentPage
{
    private static readonly HttpClient client = new();

    /// <summary>
    /// Key/value store that every part of the page reads through GetSettingText and that Logout
    /// writes through Insert.
    /// </summary>
    Services.Sqlite.SqliteServiceSettings settings = new Services.Sqlite.SqliteServiceSettings();
    /// <summary>
    /// Sent as the X-App-API-Key header on the avatar upload.
    /// </summary>
    string APP_KEY = new Helpers.HelperFunctions().APP_KEY;

    /// <summary>
    /// The avatar view. PaintAsync replaces it with a new Image on every paint, and the crop
    /// handlers set its Source when they run, so they update whichever instance is current at that
    /// moment.
    /// </summary>
    Image image = new Image();

    /// <summary>
    /// Builds no content. The page body is created in OnAppearing, so nothing is shown before the
    /// first paint.
    /// </summary>
    public User()
	{
		Title = "Mi Perfil";
        Visual = VisualMarker.Default;
	}

    /// <summary>
    /// Rebuilds the whole page on every appearance, so changes to the stored settings are shown
    /// when the user returns to it. The overlay is hidden only after PaintAsync completes.
    /// </summary>
    protected async override void OnAppearing()
    {

        Controls.UserDialogs.Maui.UserDialogs.Instance.ShowLoading("Cargando");
        // Task.Run keeps PaintAsync's blocking work off the UI thread: the avatar download and the
        // QR encoding. For that reason PaintAsync posts its permission request and its Content
        // assignment back to the main thread.
        await Task.Run(() => PaintAsync());
        Controls.UserDialogs.Maui.UserDialogs.Instance.HideHud();


    }

    /// <summary>
    /// The path is the cropped file produced by the cropper. Any failure, such as an unreadable
    /// file, a network error, a non-success status or a failure in UpdatePhotoProfileAsync, ends in
    /// a single alert. The preview already placed in image is left as it is.
    /// </summary>
    private async Task SavePhoto_ClickedAsync(string path)
    {
        try
        {
            Services.UserService userService = new Services.UserService();
            using (var client = new HttpClient())
            {
                // Disposing formData at the end of the block also closes the file stream added
                // below.
                using var formData = new MultipartFormDataContent();
                formData.Headers.ContentType.MediaType = "multipart/form-data";
                // The quotes are part of the form-data name and filename as sent. The FileStream
                // opened here is closed when formData is disposed.
                formData.Add(new StreamContent(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)), "\"file\"", "\"" + path + "\"");
                // The header is added to this local client only, so it applies to this one upload.
                client.DefaultRequestHeaders.Add("X-App-API-Key", APP_KEY);



                // The idClient comes from the stored UserId setting, which Logout clears, so an
                // upload after logout sends an empty id.
                var response = await client.PostAsync("https://catalog-store.example/api2/Profile/SetAvatar?idClient=" + settings.GetSettingText("UserId"), formData);
                // A non-2xx reply throws here, which jumps to the catch block, so
                // UpdatePhotoProfileAsync is never called with an error body.
                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();
                // Every double quote is removed from the reply. For example, a JSON string reply
                // "abc" becomes abc before it is passed on.
                responseString = responseString.Replace("\"", "");

                //actualiza en el servidor
                await userService.UpdatePhotoProfileAsync(responseString);
            }
        }
        catch (Exception)
        {
            Controls.UserDialogs.Maui.UserDialogs.Instance.Alert("Ocurrio un error inesperado", "Error", "Ok");
        }
    }

    /// <summary>
    /// Both photo paths first check IsCaptureSupported and stop with an alert when it is false.
    /// </summary>
    private async Task SelectPhoto_ClickedAsync()
    {
        if (!MediaPicker.Default.IsCaptureSupported)
        {
            await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
            return;
        }
        try
        {
            // A null result means the user cancelled the picker, and the page is left unchanged.
            var photo = await MediaPicker.Default.PickPhotoAsync();
            if (photo == null)
            {
                return;
            }
            // The crop settings match the ones in TakePhoto_ClickedAsync: a square 1:1 ratio shown
            // as an oval, with titles in Spanish.
            ImageCropper.Maui.ImageCropper cropper = new ImageCropper.Maui.ImageCropper
            {
                PageTitle = "Recorte la foto",
                AspectRatioX = 1,
                AspectRatioY = 1,
                CropShape = ImageCropper.Maui.ImageCropper.CropShapeType.Oval,
                TakePhotoTitle = "Tomar foto",
                CancelButtonTitle = "Cancelar",
                Success = (imageFile) =>
                {
                    // The handler's work is posted to the main thread because it sets
                    // image.Source; the upload is then started from there.
                    MainThread.BeginInvokeOnMainThread(async () =>
                   {
                       using WebClient webClient = new WebClient();
                       // The cropped file is read into memory once. The stream factory below can
                       // then build a fresh MemoryStream over the same bytes each time the image
                       // source asks for one.
                       var byteArray = webClient.DownloadData(imageFile);
                       image.Source = ImageSource.FromStream(() => new MemoryStream(byteArray));
                       await SavePhoto_ClickedAsync(imageFile);
                   });
                }
            };
            // Opens the cropper over this page on the picked file. Success fires only once the
            // user confirms a crop.
            cropper.Show(this, photo.FullPath);
        }
        catch (Exception)
        {
            // Permission and picker failures all end here with one generic message asking the user
            // to grant permissions.
            await Task.Run(() => Controls.UserDialogs.Maui.UserDialogs.Instance.Alert("Por favor de todos los permiso a la aplicación, para su correcto funcionamiento", "Error", "Aceptar"));
            return;
        }
    }

    /// <summary>
    /// Mirrors SelectPhoto_ClickedAsync, except the source file comes from the camera through
    /// TakePhotoAsync.
    /// </summary>
    private async Task TakePhoto_ClickedAsync()
    {
        if (!MediaPicker.Default.IsCaptureSupported)
        {
            await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
            return;
        }
        string path = "";
        try
        {
            path = await TakePhotoAsync();
            // An empty path is TakePhotoAsync's signal for a cancelled, refused or failed capture,
            // so nothing is cropped or uploaded.
            if (path == "")
            {
                return;
            }
            ImageCropper.Maui.ImageCropper cropper = new ImageCropper.Maui.ImageCropper
            {
                PageTitle = "Recorte la foto",
                AspectRatioX = 1,
                AspectRatioY = 1,
                CropShape = ImageCropper.Maui.ImageCropper.CropShapeType.Oval,
                TakePhotoTitle = "Tomar foto",
                CancelButtonTitle = "Cancelar",
                Success = (imageFile) =>
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        WebClient webClient = new WebClient();
                        var byteArray = webClient.DownloadData(imageFile);
                        // As in the picker path, the bytes are held in memory so each stream
                        // request gets its own MemoryStream.
                        image.Source = ImageSource.FromStream(() => new MemoryStream(byteArray));
                        await SavePhoto_ClickedAsync(imageFile);
                    });
                }
            };
            cropper.Show(this, path);
        }
        catch (Exception)
        {
            await Task.Run(() => Controls.UserDialogs.Maui.UserDialogs.Instance.Alert("Por favor de todos los permiso a la aplicación, para su correcto funcionamiento", "Error", "Aceptar"));
            return;
        }
    }

    /// <summary>
    /// Turns every outcome other than a captured file into "". If the user cancels,
    /// CapturePhotoAsync returns null, photo.FullPath then throws, and the general catch returns
    /// the empty path.
    /// </summary>
    private async Task<string> TakePhotoAsync()
    {
        string path = "";
        try
        {
            var photo = await MediaPicker.Default.CapturePhotoAsync();
            return photo.FullPath;
        }
        catch (FeatureNotSupportedException)
        {
            return path;
        }
        catch (PermissionException)
        {
            return path;
        }
        catch (Exception)
        {
            return path;
        }
    }

    /// <summary>
    /// Runs on a worker thread when called from OnAppearing. It builds every control anew and ends
    /// by handing the finished ScrollView to the main thread. Which branch is built depends only on
    /// whether the stored User value is empty.
    /// </summary>
    public async Task PaintAsync()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
        if (status == PermissionStatus.Denied)
        {
            // The permission prompt is posted to the main thread, because MAUI permission requests
            // have to run there.
            await MainThread.InvokeOnMainThreadAsync(async () => status = await Permissions.RequestAsync<Permissions.StorageWrite>());
        }
        ScrollView scrollView;
        StackLayout stackLayout;
        Label labelMessage, lblDistributor, lblCelular, lblDateBirth, lblEmail, lblEstatus, lblName, lblCategory, lblCelularTitle, lblEmailTitle, lblDateBirthTitle;
        Button btnLogout;
        Microsoft.Maui.Controls.Image imageCategory;
        scrollView = new ScrollView();
        stackLayout = new StackLayout();
        labelMessage = new Label();
        lblDistributor = new Label();
        lblCelular = new Label();
        lblDateBirth = new Label();
        lblEmail = new Label();
        lblEstatus = new Label();
        lblName = new Label();
        lblCategory = new Label();
        lblCelularTitle = new Label();
        lblEmailTitle = new Label();
        lblDateBirthTitle = new Label();
        btnLogout = new Button();
        // Replaces the shared field, so the crop handlers and the grid below work with this new
        // instance.
        image = new Image();

        btnLogout.Text = "Cerrar Sesión";
        btnLogout.BackgroundColor = Colors.White;
        btnLogout.BorderWidth = 2;
        btnLogout.BorderColor = Colors.Black;
        btnLogout.TextColor = Colors.Black;
        btnLogout.CornerRadius = 0;

        imageCategory = new Image();

        // An empty Avatar setting, no internet access or a failed download falls back to the bundled
        // profile_icon.png. The download here is synchronous and runs on the worker thread that
        // PaintAsync is on.
        if (settings.GetSettingText("Avatar") != "")
        {
            using WebClient webClient = new WebClient();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    var byteArray = webClient.DownloadData(settings.GetSettingText("Avatar"));
                    image.Source = ImageSource.FromStream(() => new MemoryStream(byteArray));
                }
                catch (WebException)
                {
                    image.Source = "profile_icon.png";
                }
            }
            else
            {
                image.Source = "profile_icon.png";
            }
        }
        else
        {
            image.Source = "profile_icon.png";
        }
        // The styles are looked up by resource key at run time. The three title labels are not
        // styled and get their gray color later.
        labelMessage.SetDynamicResource(Microsoft.Maui.Controls.Label.StyleProperty, "LabelNormalStyle");
        lblDistributor.SetDynamicResource(Microsoft.Maui.Controls.Label.StyleProperty, "LabelNormalStyle");
        lblCelular.SetDynamicResource(Microsoft.Maui.Controls.Label.StyleProperty, "LabelNormalStyle");
        lblEmail.SetDynamicResource(Microsoft.Maui.Controls.Label.StyleProperty, "LabelNormalStyle");
        lblEstatus.SetDynamicResource(Microsoft.Maui.Controls.Label.StyleProperty, "LabelNormalStyle");
        lblName.SetDynamicResource(Microsoft.Maui.Controls.Label.StyleProperty, "LabelNormalStyle");
        lblCategory.SetDynamicResource(Microsoft.Maui.Controls.Label.StyleProperty, "LabelNormalStyle");
        lblDateBirth.SetDynamicResource(Microsoft.Maui.Controls.Label.StyleProperty, "LabelNormalStyle");

        stackLayout.Padding = new Thickness(30, 30, 30, 0);


        // The full profile is built only when the stored User value is non-empty. Logout clears
        // User, so after a logout the single message below is shown instead.
        if (settings.GetSettingText("User") != null && settings.GetSettingText("User") != "")
        {
            Grid gridAvatar = new Grid();
            // The grid has one row. The spinner, the avatar and the camera icon all share that
            // cell and overlap, drawn in the order they are added, with later children on top.
            gridAvatar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            gridAvatar.WidthRequest = 150;
            gridAvatar.VerticalOptions = LayoutOptions.Start;
            gridAvatar.HorizontalOptions = LayoutOptions.Center;
            Image imageCamera = new Image(); // clase para cargar la foto
            ActivityIndicator activityIndicator = new ActivityIndicator();
            activityIndicator.VerticalOptions = LayoutOptions.Center;
            activityIndicator.HorizontalOptions = LayoutOptions.Center;
            activityIndicator.Color = Colors.Gray;
            activityIndicator.HeightRequest = 25;
            activityIndicator.WidthRequest = 25;
            activityIndicator.IsRunning = true;
            var gestureRecognizer = new TapGestureRecognizer();
            try
            {
                gestureRecognizer.Tapped += async (s, e) =>
                {
                    // The sheet returns the text of the chosen button, or the cancel text or null.
                    // Only exact matches of the two option strings start a photo flow.
                    var action = await DisplayActionSheet("Cambiar foto", "Cancelar", null, new string[] { "Tomar foto", "Seleccionar foto" });
                    if (action == "Tomar foto")
                    {
                        await TakePhoto_ClickedAsync(); // <= Esta es la función que da click para tomar una foto 
                    }
                    else if (action == "Seleccionar foto")
                    {
                        await SelectPhoto_ClickedAsync(); // <= Esta es la función que da click para seleccionar una foto 
                    }

                };
            }
            catch (Exception)
            {

            }

            // imageCamera carries the tap handler that opens the change-photo sheet.
            imageCamera.GestureRecognizers.Add(gestureRecognizer);
            imageCamera.VerticalOptions = LayoutOptions.End;
            imageCamera.HorizontalOptions = LayoutOptions.End;
            imageCamera.HeightRequest = 40;
            imageCamera.WidthRequest = 40;
            imageCamera.Source = "camera.png";
            // The spinner is added first so it sits beneath the avatar and shows only where the
            // avatar has not drawn over it.
            gridAvatar.Children.Add(activityIndicator);
            gridAvatar.Children.Add(image);
            gridAvatar.Children.Add(imageCamera);

            image.Margin = new Thickness(0, 0, 0, 10);
            image.Aspect = Aspect.AspectFit;
            image.SetDynamicResource(Microsoft.Maui.Controls.Image.BackgroundColorProperty, "backgroundColor");
            image.WidthRequest = 150;
            image.HeightRequest = 150;

            lblEmailTitle.Text = "Correo";
            lblCelularTitle.Text = "Celular";
            lblDateBirthTitle.Text = "Fecha de nacimiento";

            lblDistributor.Text = "Número de distribuidora: " + settings.GetSettingText("User");
            lblDistributor.HorizontalOptions = LayoutOptions.End;

            lblEstatus.HorizontalOptions = LayoutOptions.StartAndExpand;

            lblCelular.Text = settings.GetSettingText("Celular");

            string birthday = settings.GetSettingText("Fnacimiento");
            // Only the first 10 characters are parsed, as day/month/year split on '/'. For example
            // "05/03/1990 00:00:00" gives 5 March 1990 and is re-emitted as "05/03/1990". A
            // shorter or differently ordered value is shown as stored.
            if (birthday != "")
            { 
                try
                {
                    string[] dateParts = birthday.Substring(0, 10).Trim().Split('/');
                    // DateTime takes year, month, day, so dateParts is read in reverse order. A
                    // value that cannot be parsed, such as a month of 13 or fewer than three
                    // parts, throws and leaves the stored text unchanged.
                    DateTime date = new DateTime(Convert.ToInt32(dateParts[2]), Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[0]));
                    birthday = date.ToString("dd/MM/yyyy");
                }
                catch (Exception)
                {
                }
            }
            else 
            {
                // An empty stored birthday is shown as this placeholder instead.
                birthday = "No se capturo fecha";
            }


            lblDateBirth.Text = birthday;
            lblEmail.Text = settings.GetSettingText("Email");

            lblDistributor.TextColor = Colors.Gray;
            lblDistributor.HorizontalTextAlignment = TextAlignment.End;
            lblEstatus.Text = settings.GetSettingText("Estatus");
            lblEstatus.TextColor = Colors.Gray;
            lblName.Text = settings.GetSettingText("Name");
            lblCategory.Text = settings.GetSettingText("Category");
            lblCategory.TextColor = Colors.Gray;
            lblName.FontSize = 17;

            // The handler is attached to a button created in this paint, so each repaint attaches
            // it to a new button only once.
            btnLogout.Clicked += Logout;
            btnLogout.Margin = new Thickness(0, 10, 0, 0);


            // The category text must match one of these strings exactly, including case and
            // spacing. Any other value leaves imageCategory without a source, so no badge is shown.
            // Both "Distribuidora Master" and "Distribuidora Master Jr" use afiliadamaster.png.
            switch (settings.GetSettingText("Category"))
            {
                case "Distribuidora":
                    imageCategory.Source = "icono_afiliada.png";
                    break;
                case "Empresaria Elite":
                    imageCategory.Source = "empresariaelite.png";
                    break;
                case "Distribuidora Master":
                    imageCategory.Source = "afiliadamaster.png";
                    break;
                case "Empresaria":
                    imageCategory.Source = "empresaria.png";
                    break;
                case "Distribuidora Plus":
                    imageCategory.Source = "afiliadaplus.png";
                    break;
                case "Distribuidora Pre Master":
                    imageCategory.Source = "afiliadapremaster.png";
                    break;
                case "Empresaria Platino":
                    imageCategory.Source = "platino.png";
                    break;
                case "Distribuidora Master Jr":
                    imageCategory.Source = "afiliadamaster.png";
                    break;
            }
            imageCategory.WidthRequest = 60;
            imageCategory.HeightRequest = 60;

            StackLayout stackImagen = new StackLayout();
            var stackImageNameNumber = new StackLayout();

            stackImagen.Orientation = StackOrientation.Horizontal;
            stackImagen.Children.Add(imageCategory);
            stackImageNameNumber.Children.Add(lblName);
            stackImageNameNumber.Children.Add(lblCategory);
            stackImageNameNumber.VerticalOptions = LayoutOptions.Center;
            stackImagen.Children.Add(stackImageNameNumber);

            stackImagen.Margin = new Thickness(0, 0, 0, 15);

            lblCelularTitle.TextColor = Colors.Gray;
            lblEmailTitle.TextColor = Colors.Gray;
            lblDateBirthTitle.TextColor = Colors.Gray;

            StackLayout stackLayoutContentCenter = new StackLayout();
            stackLayoutContentCenter.Orientation = StackOrientation.Horizontal;

            stackLayoutContentCenter.Children.Add(lblEstatus);
            stackLayoutContentCenter.Children.Add(lblDistributor);


            stackLayout.Children.Add(gridAvatar);
            stackLayout.Children.Add(stackImagen);


            // Each one-unit-high gray BoxView acts as a separator line between the field groups.
            stackLayout.Children.Add(new BoxView { HeightRequest = 1, Color = Colors.Gray });
            stackLayout.Children.Add(lblEmailTitle);
            stackLayout.Children.Add(lblEmail);


            stackLayout.Children.Add(new BoxView { HeightRequest = 1, Color = Colors.Gray });
            stackLayout.Children.Add(lblCelularTitle);
            stackLayout.Children.Add(lblCelular);


            stackLayout.Children.Add(new BoxView { HeightRequest = 1, Color = Colors.Gray });
            stackLayout.Children.Add(lblDateBirthTitle);
            stackLayout.Children.Add(lblDateBirth);
            stackLayout.Children.Add(new BoxView { HeightRequest = 1, Color = Colors.Gray });

            stackLayout.Children.Add(stackLayoutContentCenter);


            //info promocional web
            var externalFont = "";
            // The same font is referred to by its registered family name on iOS and by its file
            // name plus style on other platforms.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                externalFont = "FontAwesome5Free-Solid";
            }
            else
            {
                externalFont = "FontAwesome5Solid.otf#Regular";
            }

            var shareGestureRecognizer = new TapGestureRecognizer();
            // Shows an overlay, opens the share sheet for the sign-up link, and hides the overlay
            // once the share request returns.
            shareGestureRecognizer.Tapped += async (s, e) =>
            {
                await Task.Run(() =>
                {
                    Controls.UserDialogs.Maui.UserDialogs.Instance.ShowLoading("Espere un momento");
                });

                // The share link and the QR code at GenerateQR both build the same address from
                // the stored User value, so the two stay in step.
                await ShareUri("https://catalog-store.example/afiliate/" + settings.GetSettingText("User"), "Link para mis inscripciones");

                await Task.Run(() =>
                {

                    Controls.UserDialogs.Maui.UserDialogs.Instance.HideHud();
                });
            };

            stackLayout.Children.Add(new Label { Text = "Link para mis inscripciones", FontSize = 20, Margin = new Thickness(0, 10, 0, 5) });
            StackLayout stackShareLink = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Margin = new Thickness(0, 0, 0, 5),
                BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("f1f1f1"),
                GestureRecognizers = { shareGestureRecognizer }
            };
            stackShareLink.Children.Add(new Label { Text = "Toca aquí para compartir tu link ", FontSize = 15, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold });
            // The icon is a glyph drawn from externalFont, so it renders only when that font is
            // loaded.
            stackShareLink.Children.Add(new Label { FontFamily = externalFont, Text = "\uf0c5", FontSize = 15, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.End });
            stackLayout.Children.Add(stackShareLink);


            stackLayout.Children.Add(new Label { Text = "Mi tarjeta de presentación", FontSize = 20, Margin = new Thickness(0, 10, 0, 5) });
            // Encodes the same sign-up link that the share row sends.
            ImageSource QR = GenerateQR("https://catalog-store.example/afiliate/" + settings.GetSettingText("User"));
            Image imageQR = new Image();
            imageQR.Source = QR;
            imageQR.HeightRequest = 250;
            imageQR.WidthRequest = 250;
            imageQR.Margin = new Thickness(1);
            imageQR.HorizontalOptions = LayoutOptions.Center;

            // The business card is made of banner images, the logo, the QR code, the name and
            // category, and glyph-labelled phone and email rows, all stacked inside one framed
            // panel.
            Frame frameViewCard = new Frame();
            frameViewCard.Margin = new Thickness(0, 0, 0, 20);
            frameViewCard.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("FBF4F4");
            StackLayout stackViewCard = new StackLayout();
            stackViewCard.Children.Add(new Image { Source = "linecard.png" });
            stackViewCard.Children.Add(new Image { Source = "logo.png", WidthRequest = 200 });
            stackViewCard.Children.Add(imageQR);
            stackViewCard.Children.Add(new Label { Text = "Inscribete aquí", HorizontalTextAlignment = TextAlignment.Center, Margin = 1, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold });
            stackViewCard.Children.Add(new Label { TextColor = Colors.Gray, Text = settings.GetSettingText("Name"), HorizontalTextAlignment = TextAlignment.Center });
            stackViewCard.Children.Add(new Label { TextColor = Colors.Gray, Text = settings.GetSettingText("Category"), HorizontalTextAlignment = TextAlignment.Center });
            stackViewCard.Children.Add(new Image { Source = "linecardgray.png" });

            StackLayout stackInfoCard = new StackLayout();
            StackLayout stackCellInfoCard = new StackLayout { Orientation = StackOrientation.Horizontal };
            StackLayout stackEmailInfoCard = new StackLayout { Orientation = StackOrientation.Horizontal };

            // These glyph labels use externalFont in the same way as the share row icon.
            stackCellInfoCard.Children.Add(new Label { TextColor= Colors.Gray, Text = "\uf095", FontFamily = externalFont });
            stackCellInfoCard.Children.Add(new Label { TextColor= Colors.Gray, Text = settings.GetSettingText("Celular")});

            stackEmailInfoCard.Children.Add(new Label { TextColor= Colors.Gray, Text = "\uf0E0", FontFamily = externalFont });
            stackEmailInfoCard.Children.Add(new Label { TextColor= Colors.Gray, Text = settings.GetSettingText("Email")});

            stackInfoCard.Children.Add(stackCellInfoCard);
            stackInfoCard.Children.Add(stackEmailInfoCard);
            stackInfoCard.Margin = new Thickness(25, 5, 25, 10);
            stackViewCard.Children.Add(stackInfoCard);
            stackViewCard.Children.Add(new Image { Source = "alroren.png" });

            frameViewCard.Content = stackViewCard;
            stackLayout.Children.Add(frameViewCard);
            stackLayout.Children.Add(btnLogout);
            scrollView.Content = stackLayout;
        }
        else
        {
            labelMessage.Text = "Conectate a internet para ver tu perfil.";
            labelMessage.HorizontalTextAlignment = TextAlignment.Center;
            labelMessage.VerticalOptions = LayoutOptions.CenterAndExpand;
            scrollView.Content = labelMessage;
        }

        // Content is a page property, so it is set on the main thread, and only after the whole
        // tree has been built off it.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Content = scrollView;

        });

    }

    /// <summary>
    /// Uses error-correction level L, the lowest, which keeps the code small. GetGraphic(20) draws
    /// 20 pixels per module, so a 21-module code comes out at 420 pixels per side before any quiet
    /// zone. The PNG bytes are kept, and each stream request gets a new MemoryStream.
    /// </summary>
    public ImageSource GenerateQR(string codeValue)
    {
        var qrCodeData = new QRCodeGenerator().CreateQrCode(codeValue, QRCodeGenerator.ECCLevel.L);
        var qrCodeBytes = new PngByteQRCode(qrCodeData).GetGraphic(20);
        return ImageSource.FromStream(() => new MemoryStream(qrCodeBytes));
    }

    /// <summary>
    /// Opens the platform share sheet with the URI and title as a text share request.
    /// </summary>
    public async Task ShareUri(string uri, string title)
    {
        await Share.RequestAsync(new ShareTextRequest
        {
            Uri = uri,
            Title = title
        });
    }

    /// <summary>
    /// Writes ten keys through Insert using one UserSetting instance, setting Name, Value and
    /// Status again before each call. The first seven keys, Login through Avatar, get Status 0;
    /// Celular, Email and Estatus get Status 1.
    /// </summary>
    private void Logout(object sender, EventArgs e)
    {
        Models.UserSetting setting = new Models.UserSetting();
        setting.Name = "Login";
        setting.Status = 0;
        settings.Insert(setting);
        setting.Name = "User";
        setting.Value = "";
        setting.Status = 0;
        settings.Insert(setting);
        setting.Name = "Password";
        setting.Value = "";
        setting.Status = 0;
        settings.Insert(setting);
        setting.Name = "UserId";
        setting.Value = "";
        setting.Status = 0;
        settings.Insert(setting);
        setting.Name = "Name";
        setting.Value = "";
        setting.Status = 0;
        settings.Insert(setting);
        setting.Name = "Category";
        setting.Value = "";
        setting.Status = 0;
        settings.Insert(setting);
        setting.Name = "Avatar";
        setting.Value = "";
        setting.Status = 0;
        settings.Insert(setting);

        setting.Name = "Celular";
        setting.Value = "";
        setting.Status = 1;
        settings.Insert(setting);

        setting.Name = "Email";
        setting.Value = "";
        setting.Status = 1;
        settings.Insert(setting);

        setting.Name = "Estatus";
        setting.Value = "";
        setting.Status = 1;
        settings.Insert(setting);

        // The shell is rebuilt for the stored status, as the Cerrar Sesión menu item does.
        Application.Current.MainPage = new AppNoti.AppShell(false, false);
    }

}
