/*
 * Builds a sign-in screen over a full-screen background image and, on submit, posts the entered
 * credentials as a form to an authentication endpoint with an API-key header. If the response
 * contains neither of two known invalid-credential messages, it counts as a success. The fields of
 * the returned JSON object, including its nested payment-slip objects, are then written one by one
 * into the local settings store under fixed names. After that, notification topics are set for
 * login, a site cookie is removed and the main page is replaced with a new shell. ValidationsAsync
 * separately reloads catalogs when the service reports a newer catalog version than the stored
 * one.
 */
using AppNoti;
using CatalogosMovil.Helpers;
using CatalogosMovil.Interfaces;
using CatalogosMovil.Models;
using CatalogosMovil.Services;
using CatalogosMovil.Services.Sqlite;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Web;

namespace CatalogosMovil.Views;

public class Login : ContentPage
{
	/// <summary>
	/// Sent as the X-App-API-Key header on each authentication post.
	/// </summary>
	private string APP_KEY = new HelperFunctions().APP_KEY;
	Image image = new Image();
	/// <summary>
	/// Static, so this client and its default headers are shared by every Login instance for the
	/// life of the process.
	/// </summary>
	static readonly HttpClient client = new HttpClient();
	/// <summary>
	/// Receives one row per login field; Logout writes blank values under the same names.
	/// </summary>
	SqliteServiceSettings _sqlite = new SqliteServiceSettings();
	SqliteService _sqliteService = new SqliteService();
	Entry userEntry = new Entry();
	Entry passEntry = new Entry();
	StackLayout stackLayout = new StackLayout();
	StackLayout Stack = new StackLayout();
	Button login = new Button();
	Button saltar = new Button();
	Label afiliada = new Label();
    Label membresia = new Label();
	Label access = new Label();
	/// <summary>
	/// Static and shared by all instances; it must be set before a successful submit to make the
	/// new shell navigate on to the extra tab route.
	/// </summary>
	public static bool goToComercio { get; set; }

	Line linea = new Line();
	Button Aqui = new Button();
	Frame frame = new Frame();
	/// <summary>
	/// Site address whose cookie is removed after a successful login.
	/// </summary>
	private string baseUrlSite = "https://shop.example";
	public Login(bool isComercio = false)
	{
		var background = new Image
        {
            Source = "loginmovilmarzo.jpg",
            Aspect = Aspect.AspectFill
        };

        var absoluteLayout = new AbsoluteLayout();
        absoluteLayout.Children.Add(background);
        
        // With AbsoluteLayoutFlags.All the rectangle is proportional, so (0, 0, 1, 1) stretches
        // the image over the whole page.
        AbsoluteLayout.SetLayoutBounds(background, new Rect(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(background, AbsoluteLayoutFlags.All); 
		Title = "Inicia Sesión";
		Visual = VisualMarker.Default;
		image.Source = "logonegro.png";

		userEntry.Placeholder = "Usuario";
		// Numeric keyboard, matching the empty-user alert, which asks for a distributor number.
		userEntry.Keyboard = Keyboard.Numeric;
		passEntry.Placeholder = "Contraseña";
		login.Text = "Iniciar Sesión";
		saltar.Text = "¿Olvidaste tu contraseña?";
		Aqui.Text = "¿No tienes cuenta?, Registrate Aquí";
		access.Text = "Accede a tu cuenta";		
		
		userEntry.Margin = new Thickness(0, 0, 0, 5);
		passEntry.IsPassword = true;

        userEntry.BackgroundColor = Colors.White;
        passEntry.BackgroundColor = Colors.White;

		userEntry.PlaceholderColor = Colors.Gray;
        passEntry.PlaceholderColor = Colors.Gray;

        userEntry.TextColor = Colors.Black;
        passEntry.TextColor = Colors.Black;
		login.Clicked += submit_Clicked;
        Aqui.Clicked += Aqui_Clicked;
		saltar.Clicked += Saltar_Clicked; 
		var tapSaltar = new TapGestureRecognizer();
		tapSaltar.Tapped += exit_Clicked;
		saltar.GestureRecognizers.Add(tapSaltar);

		login.Margin = new Thickness(0, 30, 0, 0);
		login.BackgroundColor = Colors.Black;
        login.TextColor = Colors.White;
		login.CornerRadius = 0;
		login.FontSize = 15;

		Aqui.Padding = new Thickness(0, 10, 0, 0);
		Aqui.BackgroundColor = Colors.White;
		Aqui.TextColor = Colors.Gray;
		Aqui.CornerRadius = 0;
		Aqui.HorizontalOptions = LayoutOptions.Center;
		Aqui.FontAttributes = FontAttributes.Bold;

		saltar.BackgroundColor = Colors.White;
		saltar.TextColor = Colors.Gray;
		saltar.CornerRadius = 0;
		saltar.FontAttributes = FontAttributes.Bold;

		access.FontSize = 20;
		access.TextColor = Colors.Black;
		access.HorizontalTextAlignment = TextAlignment.Center;
		
		BoxView boxview = new BoxView
		{
			HeightRequest = 0.3,
			HorizontalOptions = LayoutOptions.Fill,
			Color = Colors.Gray,
            Margin = new Thickness(0,10),
		};

        BoxView boxview2 = new BoxView
        {
            HeightRequest = 0.3,
            HorizontalOptions = LayoutOptions.Fill,
            Color = Colors.Gray,
            Margin = new Thickness(0,15,0,0),
        };

		stackLayout.Padding = new Thickness(10, 0, 10, 0);
		image.VerticalOptions = LayoutOptions.EndAndExpand;
		image.Margin = 15;

		frame.BackgroundColor = Colors.White;
        stackLayout.Padding = new Thickness(20);
		frame.WidthRequest = 300;
        frame.HorizontalOptions = LayoutOptions.Center; 
        frame.VerticalOptions = LayoutOptions.CenterAndExpand; 

		// Children are stacked in the order added, so this sequence is the top-to-bottom order
		// inside the white frame.
		Stack.Children.Add(image);
		
		Stack.Children.Add(access);
		Stack.Children.Add(boxview);
        Stack.Children.Add(userEntry);
        Stack.Children.Add(passEntry);
        Stack.Children.Add(login);
		Stack.Children.Add(boxview2);
		Stack.Children.Add(Aqui);
		Stack.Children.Add(saltar);
		
		// Same full-page proportional bounds as the background; it is added to the absolute layout
		// after the image, so the frame is drawn on top of it.
		AbsoluteLayout.SetLayoutBounds(stackLayout, new Rect(0, 0, 1, 1)); 
		AbsoluteLayout.SetLayoutFlags(stackLayout, AbsoluteLayoutFlags.All);

		frame.Content = Stack;
		stackLayout.Children.Add(frame);
		absoluteLayout.Children.Add(stackLayout);
		Content = absoluteLayout;
	}
	private async void Aqui_Clicked(object sender, EventArgs e)
	{
		await Shell.Current.GoToAsync("//tabbar/AfiliateWebViewPage"); 
	}
	private async void Saltar_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new RecoverPassword());
    }
	
    private async void submit_Clicked(object sender, EventArgs e)
	{
		string message = "";
        // HttpUtility.UrlEncode returns null for null input, so the empty checks below also catch
        // fields never typed in. The form itself uses the raw text, because FormUrlEncodedContent
        // encodes its own values. The encoded form is what gets stored as User, e.g. "a b" is
        // stored as "a+b".
        string user = HttpUtility.UrlEncode(userEntry.Text);
        string pass = HttpUtility.UrlEncode(passEntry.Text);

        // Loading indicator shown here is hidden at the end of the method on every path.
        await Task.Run(() =>
        {
            Controls.UserDialogs.Maui.UserDialogs.Instance.ShowLoading("Cargando");
        });

        // Without internet access no request is made and only the no-connection alert is shown.
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
		{
			try
			{
				if (user != null && user != "")
				{
					if (pass != null && pass != "")
					{
						FormUrlEncodedContent formContent = new FormUrlEncodedContent(new Dictionary<string, string> { { "user", userEntry.Text }, { "password", passEntry.Text } });
						// The header collection persists on the shared static client, so the old
						// value is removed first; otherwise each submit would add another value
						// for the same header.
						client.DefaultRequestHeaders.Remove("X-App-API-Key");
						client.DefaultRequestHeaders.Add("X-App-API-Key", APP_KEY);
						string RequestUri = "https://shop.example/api2/Auth";
						var data = await client.PostAsync(RequestUri, formContent);
						var result = await data.Content.ReadAsStringAsync();

						// Wrapping the body in brackets lets a single JSON object parse as a
						// one-element array, e.g. {"idClient":5} becomes [{"idClient":5}], so
						// json[0] is that object. A body that is not valid JSON throws here and
						// ends in the catch below.
						JArray json = JArray.Parse("[" + result + "]");
						var messages = new string[] { "Invalid username and/or password", "Usuario y/o Contraseña incorrecta" };

						// Case-insensitive substring test against the English and Spanish
						// rejection texts; any other response is treated as a successful login.
						if (result.ToLower().Contains(messages[0].ToLower()) || result.ToLower().Contains(messages[1].ToLower()))
						{
							message = "Usuario y/o contraseña incorrecta";
							DependencyService.Get<IMessages>().ShortAlert(message);
						}
						else
						{
							// One UserSetting object is reused, and each Insert sees only the
							// Name, Value and Status set just before it. The Login row gets no
							// Value, only Status 1.
							UserSetting data_ = new UserSetting();
							data_.Name = "Login";
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "User";
							data_.Value = user;
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "Password";
							data_.Value = passEntry.Text;
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "UserId";
							// A missing top-level property gives a null token, and
							// Convert.ToString turns that into an empty string.
							data_.Value = Convert.ToString(json[0]["idClient"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "Name";
							// First and last name are joined directly, e.g. "Ana" and "Ruiz"
							// become "AnaRuiz".
							data_.Value = Convert.ToString(json[0]["first_name"]) + Convert.ToString(json[0]["last_name"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "Category";
							data_.Value = Convert.ToString(json[0]["category"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "Avatar";
							data_.Value = Convert.ToString(json[0]["UrlAvatar"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "Celular";
							data_.Value = Convert.ToString(json[0]["cellphone"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "Email";
							data_.Value = Convert.ToString(json[0]["email"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "Estatus";
							data_.Value = Convert.ToString(json[0]["status_description"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "Fnacimiento";
							data_.Value = Convert.ToString(json[0]["fnacimiento"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "idClient";
							// The nested objects must be present: if one is missing, indexing into
							// the null token throws and the catch reports no connection after some
							// rows have already been written.
							data_.Value = Convert.ToString(json[0]["fichaPagoPaynet"]["idClient"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "user_ficha";
							data_.Value = Convert.ToString(json[0]["fichaPagoPaynet"]["user"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "name_ficha";
							data_.Value = Convert.ToString(json[0]["fichaPagoPaynet"]["name"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "reference_paynet";
							data_.Value = Convert.ToString(json[0]["fichaPagoPaynet"]["reference"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "codebar";
							data_.Value = Convert.ToString(json[0]["fichaPagoPaynet"]["codebar"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "branch_office";
							data_.Value = Convert.ToString(json[0]["fichaPagoBanamex"]["branch_office"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "account_number";
							data_.Value = Convert.ToString(json[0]["fichaPagoBanamex"]["account_number"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "reference_banamex";
							data_.Value = Convert.ToString(json[0]["fichaPagoBanamex"]["reference"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "ClabeInterbancaria";
							data_.Value = Convert.ToString(json[0]["fichaPagoTranferencia"]["ClabeInterbancaria"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "name_transfer";
							data_.Value = Convert.ToString(json[0]["fichaPagoTranferencia"]["name"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							data_.Name = "reference_transfer";
							data_.Value = Convert.ToString(json[0]["fichaPagoTranferencia"]["reference"]);
							data_.Status = 1;
							_sqlite.Insert(data_);

							TopicsService topicsService = new();
							topicsService.SetTopics("login", false);

							DependencyService.Get<ICookie>().RemoveCookie(baseUrlSite);

							Controls.UserDialogs.Maui.UserDialogs.Instance.HideHud();
							

							// The new shell is assigned first so that Shell.Current refers to it
							// when the tab route is resolved.
							if (goToComercio)
							{
                                Application.Current.MainPage = new AppShell(false, false);
                                await Shell.Current.GoToAsync("//tabbar/RaltezoWebViewPage");
                            }
							else									
								Application.Current.MainPage = new AppShell(false, false);
						}
					}
					else
					{
						message = "Introduzca su contraseña";
						DependencyService.Get<IMessages>().ShortAlert(message);
					}
				}
				else
				{
					message = "Introduzca su número de distribuidor/a";
					DependencyService.Get<IMessages>().ShortAlert(message);
				}
			}
			catch (Exception)
			{
				DependencyService.Get<IMessages>().ShortAlert("No hay conexión.");
			}
		}
		else
		{
			DependencyService.Get<IMessages>().ShortAlert("No hay conexión.");
		}
        // Runs on every path, including after a success where the indicator was already hidden.
        Controls.UserDialogs.Maui.UserDialogs.Instance.HideHud();
    }
	private async void exit_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new RecoverPassword());
    }
    /// <summary>
    /// Reloads catalogs only when the reported version is nonzero and greater than the local one.
    /// For example, local 3 and remote 5 trigger a reload and then store 5, while remote 0 or 3
    /// does nothing.
    /// </summary>
    public async Task ValidationsAsync()
	{
		try
		{
			CatalogService _catalogService = new CatalogService();
			PromotionsService _promotionsService = new();
            JToken response = _catalogService.GetCatalogsVersions();

            if (response != null)
			{
				int localVersion = _sqliteService.GetVersion();
				// A missing Version property makes the indexer return null, and the ToString call
				// then throws into the catch.
				int apiVersion = Convert.ToInt32(response["Version"].ToString());

				if (apiVersion != 0 && localVersion < apiVersion)
				{
					// The label is only handed to ProcessApiAsync and is never added to this page.
					Label loading = new Label();
					loading.VerticalOptions = LayoutOptions.CenterAndExpand;
					loading.HorizontalOptions = LayoutOptions.CenterAndExpand;
					loading.Text = "Cargando";

					await _catalogService.ProcessApiAsync("", loading);

					// The version is stored only after processing completes, so a failed reload
					// leaves the old version and is retried on the next call.
					_sqliteService.AddVersion(apiVersion);
				}
			}
		}
		catch (Exception ex)
		{
			// The error is shown and then rethrown, so the caller still sees the failure.
			DependencyService.Get<IMessages>().ShortAlert(ex.Message);
			throw;
		}
	}
}
