/*
 * Signs the user out as soon as the page is constructed. It first sets the notification topics for
 * logout. It then writes each login field name used by the sign-in screen back into the local
 * settings store with an empty value and status 0. Unless isApp is true, it finally replaces the
 * main page with a new shell; the page itself is given no content.
 */
using AppNoti;
using CatalogosMovil.Models;
using CatalogosMovil.Services;
using CatalogosMovil.Services.Sqlite;

namespace CatalogosMovil.Views;

public class Logout : ContentPage
{
	/// <summary>
	/// Same settings store and row names that the login screen fills.
	/// </summary>
	SqliteServiceSettings settings = new SqliteServiceSettings();
	public Logout(bool isApp = false)
	{
		// All work happens in the constructor, so creating this page is enough to log out.
		Logout_action(isApp);
    }

	private void Logout_action(bool isApp)
	{
		TopicsService topicsService = new();
		topicsService.SetTopics("logout", false);

		// One object is reused for every row. The Login row keeps its default Value and only gets
		// Status 0, while every later row is given an empty Value.
		UserSetting data_ = new UserSetting();
		data_.Name = "Login";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "User";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "Password";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "UserId";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "Name";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "Category";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "Avatar";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "Celular";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "Email";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "Estatus";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "Fnacimiento";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "idClient";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "user_ficha";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);
		
		data_.Name = "name_ficha";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "reference_paynet";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "codebar";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "branch_office";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "account_number";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "reference_banamex";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "ClabeInterbancaria";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "name_transfer";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		data_.Name = "reference_transfer";
		data_.Value = "";
		data_.Status = 0;
		settings.Insert(data_);

		// When isApp is true, the main page is left unchanged here.
		if (!isApp)
            Application.Current.MainPage = new AppShell(false, false);
    }
}
