/*
 * Drives the Login, RecoverPassword and tracking forms through a range of inputs and checks the
 * toast, alert or label text that each one produces. Each case starts from Fresh and may put one
 * host into the test data's "down" list, which is how the no-connection rows reach their answer
 * while the phone is still online. The user's steps are then replayed with Run, and the test
 * searches the recorded screen text.
 */
namespace CatalogosMovil.Tests;

/// <summary>The forms' answers: Login's checks, RecoverPassword's three answers, each carrier's reply and error.</summary>
public class FormRules : AppTest
{
    public FormRules(AppFixture f) : base(f) { }

    /// <summary>
    /// Each row gives a user, a password, whether the phone is online, the expected toast and an
    /// optional host to take down. The last two rows reach the same toast by different routes: one
    /// goes offline, the other stays online while a host fails.
    /// </summary>
    [Theory]
    [InlineData("", "Secreta123", true, "Introduzca su número de distribuidor/a")]
    [InlineData("maria", "", true, "Introduzca su contraseña")]
    [InlineData("maria", "Mala123", true, "Usuario y/o contraseña incorrecta")]
    [InlineData("maria", "Secreta123", false, "No hay conexión.")]
    [InlineData("maria", "Secreta123", true, "No hay conexión.", "shop.example")]
    public void Login_refuses_empty_fields_a_wrong_password_and_no_connection(string user, string pass, bool online, string toast, string down = null)
    {
        Fresh(d => { if (down != null) d["down"] = new JsonArray(down); });
        if (!online) Run("offline");
        var s = LogIn(user, pass);
        // The trailing newline in the needle stops a longer toast that only begins with the
        // expected text from matching.
        Assert.Contains("toast: " + toast + "\n", s);
        // Whatever the refusal, Login must remain on screen in the logged-out shell, and no Login
        // setting may be stored.
        Assert.Contains("== Inicia Sesión (Login) ==\n" + LoggedOut, Last(""));
        Assert.Null(new SqliteServiceSettings().GetSetting("Login"));
    }

    [Theory]
    [InlineData("WhatsApp 5512345678", "alert: Enviado: Solicitud enviada, revisa tu WhatsApp.")]
    [InlineData("Correo Electrónico nadie@correo.example", "alert: Aviso: WhatsApp / Email no resgistrado")]
    [InlineData("", "alert: Aviso: Favor de capturar tu Correo Electrónico o WhatsApp")]
    [InlineData("WhatsApp 5512345678", "alert: Aviso: No hay conexión", "catalogos.example")]
    public void Recover_password_answers_sent_not_registered_or_fill_in(string typed, string alert, string down = null)
    {
        Fresh(d => { if (down != null) d["down"] = new JsonArray(down); });
        Run("menu Comprar", "tap ¿Olvidaste tu contraseña?");
        // On the empty row nothing is typed, so Solicitar is tapped with both fields blank.
        if (typed != "") Run("type " + typed);
        Assert.Contains(alert + "\n", Run("tap Solicitar"));
    }

    /// <summary>
    /// The params array lets the DHL success row check three lines while each error row checks one.
    /// </summary>
    [Theory]
    [InlineData("DHL", "4829105736", "label: Estatus: En ruta de entrega", "label: Origen: MEXICO CITY - MEXICO (2026-12-03T11:20:00)", "label: 2026-12-03 11:20:00 - Envío recolectado - MEXICO CITY - MEXICO")]
    [InlineData("Estafeta", "805524", "alert: Aviso: No hay información para la guía 805524")]
    [InlineData("DHL", "805524", "alert: Aviso: No Shipments Found")]
    [InlineData("DHL", "", "alert: Aviso: Favor de capturar tu número de guía")]
    public void Tracking_shows_each_carriers_reply_or_its_error(string carrier, string waybill, params string[] shown)
    {
        Fresh();
        var s = Run("open TrackingOrders", "tap " + carrier, "type Número de guía " + waybill, "tap Rastrear");
        foreach (var line in shown) Assert.Contains(line + "\n", s);
    }
}
