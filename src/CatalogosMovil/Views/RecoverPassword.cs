/*
 * Builds a password recovery page entirely in code: a full-screen background image with a centered
 * white frame on top. The frame holds a WhatsApp field, an email field, a request button, a link
 * back to login and contact labels. The request button's handler checks connectivity and that
 * WhatsApp or email is filled in. It then posts the entered values as query parameters, with an
 * app key header, to a recovery endpoint. The response status picks the alert shown, and on
 * success the fields are cleared and the page is popped.
 */
using Controls.UserDialogs.Maui;

namespace CatalogosMovil.Views;

public class RecoverPassword : ContentPage
{
    /// <summary>
    /// Key read once per page instance and sent as the X-App-API-Key header on each recovery
    /// request.
    /// </summary>
    string APP_KEY = new CatalogosMovil.Helpers.HelperFunctions().APP_KEY;

	private Entry afiliada = new Entry();
	private Entry mail = new Entry();
	private Entry celular = new Entry();

	Frame frame = new Frame();

    Label oSeparador = new Label();
    Label lblPass = new Label();
	Label lblInfo = new Label();
	Label lblContactTel = new Label();
    Label lblContactWA = new Label();

    Image image = new Image();

	Button login = new Button();

	StackLayout Stack = new StackLayout();
	StackLayout stackLayoutPadre = new StackLayout();
	/// <summary>
	/// Static, so one client and its default headers are shared by every instance of this page;
	/// this is why the handler removes the key header before adding it.
	/// </summary>
	private static readonly HttpClient client = new HttpClient();

    public RecoverPassword()
	{
      
        var background = new Image
        {
            Source = "loginmovilmarzo.jpg",
            Aspect = Aspect.AspectFill
        };

        // Background and form are both placed at proportional bounds (0,0,1,1) with All flags, so
        // each fills the whole page; the form is added later and draws on top.
        var rootLayout = new AbsoluteLayout();
        rootLayout.Children.Add(background);
        AbsoluteLayout.SetLayoutBounds(background, new Rect(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(background, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);

        this.Title = "Recuperar Contraseña";
        this.Visual = VisualMarker.Default;
        image.Source = "logonegro.png";
        Button buttonRecover = new Button();
        buttonRecover.Text = "Solicitar";
        buttonRecover.Margin = new Thickness(0, 25, 0, 0);
        buttonRecover.BackgroundColor = Microsoft.Maui.Graphics.Colors.Black;
        buttonRecover.TextColor = Microsoft.Maui.Graphics.Colors.White;
        buttonRecover.CornerRadius = 0;

        // Clicking this button runs the whole recovery request flow in Button_Clicked.
        buttonRecover.Clicked += Button_Clicked;

        lblPass.Text = "Recupera tu contraseña";
        lblPass.TextColor = Microsoft.Maui.Graphics.Colors.Black;
        lblPass.FontSize = 18;
        lblPass.FontAttributes = FontAttributes.Bold;
        lblPass.HorizontalOptions = LayoutOptions.Center;
        lblPass.Margin = new Thickness(0, 0, 0, 10);

        login.Text = "Inicia sesión aquí.";
        login.Margin = new Thickness(0, 5, 0, 0);

        login.BackgroundColor = Microsoft.Maui.Graphics.Colors.White;
        login.TextColor = Microsoft.Maui.Graphics.Colors.Gray;
        login.FontAttributes = FontAttributes.Bold;

        login.Clicked += async (s, e) =>
        {
            // The route starts with "//", so Shell treats it as absolute and goes to LoginShop
            // under tabbar instead of pushing onto the current stack.
            await Shell.Current.GoToAsync("//tabbar/LoginShop");
        };

        lblInfo.Text = "El celular o correo debe coincidir con\r\nel registrado al momento de tu inscripción,\r\nsi tienes problemas con tu información,\r\ncomunícate con nosotros";
        lblInfo.TextColor = Microsoft.Maui.Graphics.Colors.Black;
        lblInfo.HorizontalOptions = LayoutOptions.Center;
        lblInfo.HorizontalTextAlignment = TextAlignment.Center;

        lblInfo.Margin = new Thickness(0, 10, 0, 0);

        lblContactTel.Text = "Teléfono: 55-0000-0000";
        lblContactTel.TextColor = Microsoft.Maui.Graphics.Colors.Black;
        lblContactTel.HorizontalOptions = LayoutOptions.Center;
        lblContactTel.Margin = new Thickness(0, 20, 0, 0);

        lblContactWA.Text = "Whatsapp:  +5215500000000";
        lblContactWA.TextColor = Microsoft.Maui.Graphics.Colors.Black;
        lblContactWA.HorizontalOptions = LayoutOptions.Center;


        mail.PlaceholderColor = Microsoft.Maui.Graphics.Colors.Gray;
        afiliada.PlaceholderColor = Microsoft.Maui.Graphics.Colors.Gray;
        celular.PlaceholderColor = Microsoft.Maui.Graphics.Colors.Gray;

        mail.Keyboard = Keyboard.Email;
        mail.TextColor = Microsoft.Maui.Graphics.Colors.Black;
        mail.Placeholder = "Correo Electrónico";
        mail.BackgroundColor = Color.FromArgb("#FFFFFF");


        afiliada.Keyboard = Keyboard.Numeric;
        afiliada.TextColor = Microsoft.Maui.Graphics.Colors.Black;
        afiliada.Placeholder = "No. Afiliada";
        afiliada.Margin = new Thickness(0, 0, 0, 5);


        celular.Keyboard = Keyboard.Numeric;
        celular.TextColor = Microsoft.Maui.Graphics.Colors.Black;
        celular.Placeholder = "WhatsApp";
        // Ten characters is also the exact length Button_Clicked needs to word its success alert
        // as a WhatsApp message.
        celular.MaxLength = 10;
        celular.BackgroundColor = Color.FromArgb("#FFFFFF");
        celular.Margin = new Thickness(0, 0, 0, 5);


        oSeparador.Text = "Ó";
        oSeparador.HorizontalTextAlignment = TextAlignment.Center;
        oSeparador.TextColor = Microsoft.Maui.Graphics.Colors.Black;

        stackLayoutPadre.Padding = new Thickness(10, 0, 10, 0);
        

        image.VerticalOptions = LayoutOptions.EndAndExpand;
        image.Margin = 10;

        frame.BackgroundColor = Microsoft.Maui.Graphics.Colors.White;
        stackLayoutPadre.Padding = 20;
        frame.WidthRequest = 310;
        frame.HorizontalOptions = LayoutOptions.Center;
        frame.VerticalOptions = LayoutOptions.CenterAndExpand;

        // Children appear top to bottom in this order.
        Stack.Children.Add(image);
        Stack.Children.Add(lblPass);
        Stack.Children.Add(celular);
        Stack.Children.Add(oSeparador);
        Stack.Children.Add(mail);
        Stack.Children.Add(buttonRecover);
        Stack.Children.Add(login);
        Stack.Children.Add(lblInfo);
        Stack.Children.Add(lblContactTel);
        Stack.Children.Add(lblContactWA);

        AbsoluteLayout.SetLayoutBounds(stackLayoutPadre, new Rect(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(stackLayoutPadre, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);
        frame.Content = Stack;
        stackLayoutPadre.Children.Add(frame);
        rootLayout.Children.Add(stackLayoutPadre);

        this.Content = rootLayout;
    }
    


    private async void Button_Clicked(object? sender, EventArgs e)
    {
        // Only full Internet access counts; any other access state falls through to the
        // no-connection alert at the end.
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            // Either field is enough; a whitespace-only value also passes this check because only
            // null or empty is rejected.
            if (!string.IsNullOrEmpty(celular.Text) || !string.IsNullOrEmpty(mail.Text))
            {

                // The body is an empty form; every value travels in the query string instead.
                var content = new FormUrlEncodedContent(new Dictionary<string, string>());
                // DefaultRequestHeaders.Add appends another value, so without this Remove each
                // click on the shared client would stack one more copy of the key.
                client.DefaultRequestHeaders.Remove("X-App-API-Key");
                client.DefaultRequestHeaders.Add("X-App-API-Key", APP_KEY);

                HttpResponseMessage response;
                try
                {
                    response = await client.PostAsync(
                            $"https://catalogos.example/api2/Auth/RequestChangePasswordEmail?email={Uri.EscapeDataString(mail.Text ?? "")}&afiliado={Uri.EscapeDataString(afiliada.Text ?? "")}&celular={Uri.EscapeDataString(celular.Text ?? "")}", content);
                }
                catch (Exception)
                {
                    // A request that fails or times out gets the same alert as no connection.
                    await UserDialogs.Instance.AlertAsync("No hay conexión", "Aviso", "Ok");
                    return;
                }

                // The body is read and discarded; only the status code decides what happens next.
                await response.Content.ReadAsStringAsync();

                // Chooses the wording of the success alert: "5512345678" (10 chars) says WhatsApp,
                // while "55123" or an empty field says email.
                bool isCellphone = false;
                if (!string.IsNullOrEmpty(celular.Text))
                {
                    isCellphone = (celular.Text.Length == 10);
                }

                // Any non-success status, whatever its cause, is reported as the contact not being
                // registered.
                if (response.IsSuccessStatusCode)
                {
                    await UserDialogs.Instance.AlertAsync("\nSolicitud enviada, revisa tu " + (isCellphone ? "WhatsApp" : "correo electronico") + ".", "Enviado", "Ok");
                    mail.Text = "";
                    celular.Text = "";
                    // Fields are cleared before leaving, so the form is empty if this page
                    // instance is shown again.
                    await Navigation.PopAsync();
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("\nWhatsApp / Email no resgistrado", "Aviso", "Ok");
                }
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("\nFavor de capturar tu Correo Electrónico o WhatsApp", "Aviso", "Ok");
            }
        }
        else
        {
            await UserDialogs.Instance.AlertAsync("No hay conexión", "Aviso", "Ok");
        }
    }
}
