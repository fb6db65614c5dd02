using AppNoti;
using CatalogosMovil.Interfaces;
using CatalogosMovil.Services.Sqlite;
using CatalogosMovil.Views;
using CatalogosMovilMaui.Platforms.Android.Dependency;

namespace CatalogosMovilMaui;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
#if ANDROID
        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<Raltezo.Views.WebViews.HybridWebView, Platforms.Android.Handler.HybridWebViewHandler>();
        });
#endif

        DependencyService.Register<IPathService, PathService>();
        DependencyService.Register<ICookie, CookieService>();
        DependencyService.Register<IFirebaseTopic, FirebaseTopic>();
        DependencyService.Register<IMessages, Messages>();

        Routing.RegisterRoute("promotiondetails", typeof(PromotionDetails));

        return builder.Build();
    }
}
