/*
 * Exercises how the web view pages handle addresses. Each test loads pages with "web" steps and
 * checks whether the navigation was cancelled, which page the shell ends on, and any script or
 * dialog that appears.
 */
namespace CatalogosMovil.Tests;

/// <summary>Where the web view pages let the user go, and what their special addresses do.</summary>
public class WebViewRules : AppTest
{
    public WebViewRules(AppFixture f) : base(f) { }

    /// <summary>
    /// Rows give an optional page to start from, a target and whether it is cancelled. Another host
    /// is cancelled even with a fragment, a path on the own site is allowed, and a bank host is
    /// allowed when coming from an order page.
    /// </summary>
    [Theory]
    [InlineData("", "https://otro.example/x", true)]
    [InlineData("", "https://otro.example/x#inicio", true)]
    [InlineData("", "https://raltezo.example/comercio/mi-cuenta", false)]
    [InlineData("https://raltezo.example/orden/5", "https://banco.example/3ds", false)]
    public void Comprar_keeps_to_the_site_but_lets_a_payment_step_leave_it(string from, string url, bool cancelled)
    {
        Fresh(login: true);
        if (from != "") Run("web " + from);
        var s = Run("web " + url);
        Assert.Equal(cancelled, s.Contains("web: cancelled " + url + "\n"));
        // The expected last page is the target when allowed. When cancelled, it is the starting
        // page, or the login page if no start was given. Split strips the cookies suffix.
        Assert.Equal("web: " + (cancelled ? from == "" ? "https://catalogs.example/login" : from : url), Items(s).Last().Split(" (cookies: ")[0]);
    }

    [Fact]
    public void Comprar_sends_the_app_scheme_to_Catalogos_and_sign_up_to_Afiliate()
    {
        Fresh(login: true);
        // The app scheme is cancelled and returns to Catalogos. The sign-up path is cancelled and
        // opens the Afíliate page instead.
        var s = Run("web raltezo://com.catalogos.app");
        Assert.Contains("web: cancelled raltezo://com.catalogos.app\n", s);
        Assert.Contains("== Catálogos (MainGrid) ==", s);
        s = Run("menu Comprar", "web https://raltezo.example/afiliate-a-raltezo");
        Assert.Contains("web: cancelled https://raltezo.example/afiliate-a-raltezo\n", s);
        Assert.Contains("== Afíliate (AfiliateWebViewPage) ==", s);
    }

    [Fact]
    public void Comprar_logout_page_then_login_page_log_out_of_the_app()
    {
        Fresh(login: true);
        // Only the logout page followed by the login page logs out of the app, emptying User and
        // setting the Login status to 0.
        Assert.Contains("== Catálogos (MainGrid) ==\n" + LoggedOut, Run("web https://raltezo.example/logout", "web https://raltezo.example/login"));
        Assert.Equal(("", 0), (Setting("User"), new SqliteServiceSettings().GetSetting("Login").Status));
    }

    [Fact]
    public void Comprar_third_visit_to_the_login_page_returns_to_the_app_logged_out()
    {
        Fresh(login: true);
        // Two visits to the login page stay in the web view; the third returns to the logged-out
        // Catalogos and empties User.
        Assert.Contains("(RaltezoWebViewPage) ==", Last("web https://raltezo.example/login", "web https://raltezo.example/login"));
        Assert.Contains("== Catálogos (MainGrid) ==\n" + LoggedOut, Run("web https://raltezo.example/login"));
        Assert.Equal("", Setting("User"));
    }

    [Fact]
    public void Afiliate_sends_a_member_to_her_own_page_and_offers_the_shop_on_a_login_page()
    {
        Fresh(login: true);
        // Afíliate cancels the generic sign-up path and loads the member's own path ending in her
        // username. Other hosts are cancelled.
        var s = Run("menu Afíliate", "web https://raltezo.example/afiliate-a-raltezo");
        Assert.Contains("web: cancelled https://raltezo.example/afiliate-a-raltezo\n", s);
        Assert.Equal("web: https://raltezo.example/afiliate-a-raltezo/maria", Items(s).Last());
        Assert.Contains("web: cancelled https://otro.example/\n", Run("web https://otro.example/"));
        // On the login page, script sets the public-only and in-app flags and an action sheet asks
        // who is signing in. Replace collapses the double space that an empty title leaves before
        // "(".
        s = Run("web https://raltezo.example/login");
        Assert.Contains("js: document.getElementById('IsOnlyPublic').value = '1';document.getElementById('IsInApp').value = '1';\n", s);
        Assert.Contains("dialog: action sheet: Este inicio de sesion es para clientes publicos, deseas continuar? [Comercio/Publico/Cancelar]", s);
        Assert.Contains("== (RaltezoWebViewPage) ==", Run("tap Comercio").Replace("==  (", "== ("));
    }

    [Fact]
    public void Store_web_view_keeps_to_the_store_shows_back_on_catalogs_and_asks_before_the_app_scheme()
    {
        Fresh(login: true);
        // Going back from the store web view lands on the store page.
        Assert.Contains("(RaltezoWebViewPage) ==", Last("open ERaltezoWebViewPage", "back"));
        Run("open ERaltezoWebViewPage");
        // On a catalogs path the back arrow button appears. Other hosts are cancelled, and the app
        // scheme is cancelled behind a confirm warning that the bag will be emptied.
        Assert.Contains("button: <icon f060>", Run("web https://raltezo.example/comercio/catalogos/12"));
        Assert.Contains("web: cancelled https://otro.example/\n", Run("web https://otro.example/"));
        var s = Run("web raltezo://com.catalogos.app");
        Assert.Contains("web: cancelled raltezo://com.catalogos.app\n", s);
        Assert.Contains("confirm: : Al salir de la seccion su bolsa se eliminara, ¿Desea salir?. [Sí/Cancelar]", s);
    }
}
