/*
 * A MAUI resource dictionary whose contents come from its paired, build-time-compiled XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CatalogosMovil.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WhiteTheme : ResourceDictionary
{
	public WhiteTheme()
	{
		// Loads the entries declared in that XAML into this dictionary.
		InitializeComponent();
	}
}
