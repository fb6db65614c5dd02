/*
 * Walks each user job from start to finish. Every test resets the app with Fresh, which can log in
 * or edit the test data, then drives it with Run, Last or Show. It checks the rendered screen
 * text, and also the SQLite services, Preferences, the push topics or the test server's log. Data
 * edits made partway through a test change what later server calls return, so most tests
 * interleave Data with pull, tap or retry steps and then assert on how the app reacts.
 */
namespace CatalogosMovil.Tests;

/// <summary>One test for each job in JOBS.md, driven as a user does, checking what the user gets.</summary>
public class JobTests : AppTest
{
    public JobTests(AppFixture f) : base(f) { }

    [Fact]
    public void J01_Start_syncs_the_catalogs_then_shows_the_shell_for_the_login_state()
    {
        Fresh();
        // Clearing the database before MainMenu is built leaves the start-up sync an empty store
        // to fill, so the version 3 and the three catalogs read back afterwards must have come
        // from that sync.
        ClearDb();
        Assert.Contains("== Catálogos (MainGrid) ==\n" + LoggedOut, Show(() => new MainMenu()));
        Assert.Equal(3, new SqliteService().GetVersion());
        Assert.Equal(new[] { "Otoño Invierno 2026", "Calzado Dama", "Hogar y Cocina" }, new SqliteService().GetAll().OrderBy(c => c.Order).Select(c => c.Name));
        // A Login setting with Status 1 is enough for the next MainMenu to build the logged-in
        // shell, without going through the login form.
        new SqliteServiceSettings().Insert(new UserSetting { Name = "Login", Status = 1 });
        Assert.Contains("(RaltezoWebViewPage) ==\n" + LoggedIn, Show(() => new MainMenu()));
    }

    [Fact]
    public void J02_Theme_follows_the_phone_and_the_status_bar_with_it()
    {
        Fresh();
        // Dark mode expects a black bar with light content and light mode the reverse, and the
        // App's backgroundColor resource must switch along with the bar.
        Assert.Contains("status bar: #000000 LightContent", Run("theme dark"));
        Assert.Equal(Colors.Black, P.App.Resources["backgroundColor"]);
        Assert.Contains("status bar: #FFFFFF DarkContent", Run("theme light"));
        Assert.Equal(Colors.White, P.App.Resources["backgroundColor"]);
    }

    [Fact]
    public void J03_Catalogos_lists_the_catalogs_in_order_and_pull_syncs_again()
    {
        // Giving the first catalog Order 9 moves it to the end, which proves the grid sorts by
        // Order and not by data position. Each catalog renders four items: cover, download icon,
        // share icon and name.
        var s = Fresh(d => d["catalogs"][0]["Order"] = 9);
        Assert.Equal(new[] { "image: ~/CalzadoDama/CalzadoDama-caratula.jpg (tap)", "image: download.png (tap)", "image: share_icon.png (tap)", "label: Calzado Dama",
            "image: ~/HogaryCocina/HogaryCocina-caratula.jpg (tap)", "image: download.png (tap)", "image: share_icon.png (tap)", "label: Hogar y Cocina",
            "image: ~/OtoñoInvierno2026/OtoñoInvierno2026-caratula.jpg (tap)", "image: download.png (tap)", "image: share_icon.png (tap)", "label: Otoño Invierno 2026" }, Items(s));
        // Raising catalogVersion to 4 and dropping one catalog makes pull resync. Only the name
        // labels are compared, because the icon items repeat for every catalog.
        Data(d => { d["catalogVersion"] = 4; d["catalogs"].AsArray().RemoveAt(1); });
        Assert.Equal(new[] { "label: Hogar y Cocina", "label: Otoño Invierno 2026" }, Items(Run("pull")).Where(i => i.StartsWith("label")));
        Run("offline");
        // Offline with an empty database there is nothing to list, so the new shell shows only the
        // reconnect message.
        ClearDb();
        Assert.Equal(new[] { "label: Conectate a internet y recarga esta pagina para ver los catálogos disponibles." }, Items(Show(() => new AppShell())));
    }

    [Fact]
    public void J04_A_tapped_cover_opens_its_pages_and_offline_only_a_downloaded_one()
    {
        Fresh();
        // With four items per catalog, "tap 1" hits the first catalog's cover; further down, "tap
        // 5" hits the second catalog's cover.
        var s = Run("tap 1");
        Assert.Contains("== Otoño Invierno 2026 (HybridWebViewPage) ==", s);
        Assert.Contains(" 6 links: https://store.example/producto/chamarra-acolchada-vino/4501/1/ https://store.example/producto/bufanda-tejida-gris/4502/1/ https://store.example/producto/botin-piel-negro/4610/2/ ...", s);
        // Catalog 12 is the one just opened. Opening it stores its 4 pages even though the page
        // view lists 6 links.
        Assert.Equal(4, Stored(12).Pages.Count);
        // The second catalog was never downloaded, so once offline, tapping its cover gives the
        // not-available alert instead of opening.
        Assert.Contains("alert: Catálogo no disponible: Este catálogo no esta disponible para ver sin conexión", Run("back", "offline", "tap 5"));
    }

    [Fact]
    public void J05_Download_saves_the_pages_and_update_fetches_the_newer_version()
    {
        Fresh(login: true);
        Run("menu Catalogos");
        // "tap 2" is the first catalog's download icon. After confirming, that slot shows the
        // share icon, which marks the catalog as downloaded.
        Assert.Contains("confirm: : ¿Descargar este catálogo?", Run("tap 2"));
        Assert.Equal("image: share_icon.png (tap)", Items(Run("ok"))[1]);
        var c = Stored(12);
        Assert.True(c.Descargado);
        // Every page must have a local file, and the stored layout must point at the local path.
        // The offline open that follows depends on both.
        Assert.All(c.Pages, p => Assert.True(File.Exists(p.LocalUrl)));
        Assert.Contains($"<img src=\"{c.Pages[1].LocalUrl}\"", c.PagesLayouts);
        Assert.Contains("== Otoño Invierno 2026 (HybridWebViewPage) ==", Run("offline", "tap 1"));
        Run("back", "online");
        // Raising both versions and removing a page makes the next pull flag the catalog as
        // updatable, shown by update.png in the download slot. After the update the record must
        // hold version 4 and 3 pages, with Actualizable cleared and Descargado still set.
        Data(d => { d["catalogVersion"] = 4; d["catalogs"][0]["Version"] = 4; d["catalogs"][0]["Pages"].AsArray().RemoveAt(3); });
        Assert.Equal("image: update.png (tap)", Items(Run("pull"))[1]);
        Assert.Contains("confirm: : ¿Actualizar este catálogo?", Run("tap 2"));
        Assert.Equal("image: share_icon.png (tap)", Items(Run("ok"))[1]);
        c = Stored(12);
        Assert.Equal((4, 3, false, true), (c.Version, c.Pages.Count, c.Actualizable, c.Descargado));
        NoPasswordInUrls();
    }

    [Fact]
    public void J06_Share_sends_the_catalog_link_or_the_store_page()
    {
        Fresh();
        // "tap 3" shares the first catalog's own link. "tap 7", the second catalog's share icon,
        // shares the app's store page instead.
        Assert.Contains("share: Compartir enlace https://catalogos.example/catalogo/otono-invierno-2026\n", Run("tap 3"));
        Assert.Contains("share: Compartir enlace https://play.google.com/store/apps/details?id=com.example.Catalogos\n", Run("tap 7"));
    }

    [Fact]
    public void J07_Promociones_shows_online_stores_for_offline_and_offers_a_retry()
    {
        Fresh();
        // While offline, the retry answers with an alert and the page keeps its offline message.
        Assert.Contains("label: Conectate a inetenet para ver nuestras promociones", Run("offline", "menu Promociones"));
        Assert.Contains("alert: Sin internet: No tiene conexión a internet.", Run("tap Reinetntar"));
        Run("online");
        // Once online, the retry loads the promotions from the server: a download prompt and
        // button, then for each category a banner and a one-item carousel, all with remote images.
        Assert.Equal(new[] { "label: Descarga nuestras promociones para verlas en todo momento.", "button: Descargar",
            "image: https://cdn.example/promos/banner-temporada-movil.jpg", "carousel 1/1 (shown): https://cdn.example/promos/botines-30.jpg", "item 1: https://cdn.example/promos/botines-30.jpg (tap)",
            "image: https://cdn.example/promos/banner-afiliadas-movil.jpg", "carousel 1/1 (shown): https://cdn.example/promos/envio-gratis.jpg", "item 1: https://cdn.example/promos/envio-gratis.jpg (tap)" },
            Items(Run("tap Reinetntar")));
        // With the promotions endpoint failing, Descargar must still hide the loading indicator
        // and must not put any error text on screen.
        Data(d => d["down"] = new JsonArray("catalogs-api.example/api2/PromotionApp"));
        var failed = Run("tap Descargar");
        Assert.Contains("loading hidden", failed);
        Assert.DoesNotContain("error:", failed);
        Data(d => d.AsObject().Remove("down"));
        // With the endpoint restored, a retry followed by a download makes the carousel use a
        // local file path, and the store then holds promotions 31, 32, 41 and 42.
        Assert.Contains("carousel 1/1 (shown): ~/Promos/Botines30%menos-promo.jpg", Last("tap Reinetntar", "tap Descargar"));
        Assert.Equal(new[] { 31, 32, 41, 42 }, Call<IList<Promotion>>(New("SqliteServicePromotions"), "GetPromotions").Select(p => p.Id).Order());
    }

    [Fact]
    public void J08_Promotion_details_come_online_then_from_the_store()
    {
        Fresh();
        // Online, the details of promotion 42 come from the server, with a remote image.
        Assert.Equal(new[] { "image: https://cdn.example/promos/puntos-dobles.jpg", "image: close.png (tap)", "label: Puntos dobles", "label: • Acumula el doble de puntos en calzado." },
            Items(Run("go promotiondetails?id=42")));
        // After DownloadPromotions has stored the promotions, the server list is emptied. The
        // second visit still shows promotion 42, now with a local image path, so it must read from
        // the store.
        Call(New("PromotionsService"), "DownloadPromotions", new Label());
        Data(d => d["promotions"] = new JsonArray());
        Assert.Equal(new[] { "image: ~/Promos/Puntosdobles-promo.jpg", "image: close.png (tap)", "label: Puntos dobles", "label: • Acumula el doble de puntos en calzado." },
            Items(Last("back", "go promotiondetails?id=42")));
    }

    [Fact]
    public void J09_Login_stores_the_profile_subscribes_the_topics_and_rebuilds_the_shell()
    {
        Fresh();
        // Called with no arguments, LogIn signs in and the shell is rebuilt for the logged-in
        // state. The tuple then checks the stored login status and profile fields.
        Assert.Contains("(RaltezoWebViewPage) ==\n" + LoggedIn, LogIn());
        Assert.Equal((1, "maria", "María FernandaLópez Ríos", "Empresaria Elite", "93000100234017"),
            (new SqliteServiceSettings().GetSetting("Login").Status, Setting("User"), Setting("Name"), Setting("Category"), Setting("reference_paynet")));
        // The category topic has its space replaced by an underscore. Superset allows the app to
        // hold other topics beyond these four.
        Assert.Superset(new HashSet<string> { "afiliada", "Empresaria_Elite", "100234", "zona_centro" }, FirebaseMessaging.Instance.Topics.ToHashSet());
        NoPasswordInUrls();
    }

    [Fact]
    public void J10_Recover_password_sends_the_request_and_Login_offers_sign_up()
    {
        Fresh();
        Assert.Contains("== Recuperar Contraseña (RecoverPassword) ==", Run("menu Comprar", "tap ¿Olvidaste tu contraseña?"));
        Assert.Contains("alert: Enviado: Solicitud enviada, revisa tu correo electronico.", Run("type Correo Electrónico maria.lopez@correo.example", "tap Solicitar"));
        Assert.Contains("== Inicia Sesión (Login) ==", Run("ok"));
        // The request must also reach the server, whose log records the user id and the e-mail
        // channel.
        Assert.Contains("100234 by email maria.lopez@correo.example", Get("https://catalogs-api.example/_standin/log")["passwordRequests"].ToJsonString());
        Assert.Contains("== Afíliate (AfiliateWebViewPage) ==", Run("tap ¿No tienes cuenta?, Registrate Aquí"));
    }

    [Fact]
    public void J11_Afiliate_and_Comprar_fill_in_the_login_and_keep_then_clear_cookies()
    {
        Fresh(login: true);
        // Both menus open their web pages with the stored username. Loading the login page then
        // injects script that fills in the stored username and password and submits the form.
        Assert.Contains("web: https://catalogs.example/afiliate-a-raltezo/maria\n", Run("menu Afíliate"));
        Assert.Contains("web: https://catalogs.example/login\n", Run("menu Comprar"));
        Assert.Contains("js: document.getElementById('username').value = \"maria\";document.getElementById('password').value = \"Secreta123\";" +
            "document.getElementById('IsInApp').value = '1';document.getElementById('formLogin').submit();", Run("web https://raltezo.example/login"));
        // A cookie set on the store site is saved to the SavedCookies preference when the web view
        // loads that site. Afíliate then clears the cookie manager, and Comprar reloads the site
        // with the saved cookies.
        var cookies = Android.Webkit.CookieManager.Instance;
        cookies.SetCookie("https://raltezo.example/", "sesion=abc");
        Run("web https://raltezo.example/");
        var saved = Preferences.Get("SavedCookies", "");
        Assert.Equal((cookies.GetCookie("https://raltezo.example/"), true), (saved, saved.Contains("sesion=abc")));
        Run("menu Afíliate");
        Assert.Null(cookies.GetCookie("https://raltezo.example/"));
        Assert.Contains($"web: https://raltezo.example/ (cookies: {saved})\n", Run("menu Comprar"));
    }

    [Fact]
    public void J12_Asistente_answers_a_question_with_text()
    {
        Fresh();
        // The chat shows the greeting, the question echoed back and the answer lines, and the
        // entry is empty again after sending.
        Assert.Equal(new[] { "label: Bienvenido/a soy el asistente virtual de Lumora, escribeme tus preguntas en el siguiente chat.", "label: dudas & cual es el horario",
            "label: Atendemos de lunes a viernes de 9:00 a 18:00 y sábados de 9:00 a 14:00.", "label: También puedes escribirnos por WhatsApp.",
            "entry: Haz tu consulta = \"\"", "image: send.png (tap)" }, Items(Last("menu Asistente", "type Haz tu consulta dudas & cual es el horario", "send Haz tu consulta")));
    }

    [Fact]
    public void J13_Perfil_shows_the_stored_profile_shares_the_sign_up_link_changes_the_avatar_and_logs_out()
    {
        Fresh(login: true);
        var items = Items(Run("menu Perfil"));
        // Each expected item is checked on its own with Contains, because the profile page holds
        // further items.
        foreach (var i in new[] { "image: empresariaelite.png", "label: María FernandaLópez Ríos", "label: Empresaria Elite", "label: maria.lopez@correo.example",
                     "label: 5512345678", "label: 14/03/1988", "label: Activa", "label: Número de distribuidora: maria", "label: Mi tarjeta de presentación", "button: Cerrar Sesión" })
            Assert.Contains(i, items);
        Assert.Contains("share: Link para mis inscripciones https://catalog-store.example/afiliate/maria\n", Run("tap Toca aquí para compartir tu link"));
        // Picking a photo uploads an avatar, which the server log keys by user id 100234.
        Run("tap camera.png", "tap Seleccionar foto");
        Assert.StartsWith("https://cdn.example/uploads/avatars/100234-", (string)Get("https://catalogs-api.example/_standin/log")["avatars"]["100234"]);
        var settings = new SqliteServiceSettings();
        // Once UserId is stored as "0", the same upload ends in the generic error alert.
        settings.Insert(new UserSetting { Name = "UserId", Value = "0", Status = 1 });
        Assert.Contains("alert: Error: Ocurrio un error inesperado", Run("tap camera.png", "tap Seleccionar foto"));
        // A birth date stored as 1988-03-14 is shown unchanged. With the image host down, the
        // avatar falls back to profile_icon.png; "ok" dismisses the earlier error, and switching
        // menus reloads Perfil.
        settings.Insert(new UserSetting { Name = "Fnacimiento", Value = "1988-03-14", Status = 1 });
        Data(d => d["down"] = new JsonArray("cdn.example"));
        items = Items(Run("ok", "menu Catalogos", "menu Perfil"));
        Assert.Contains("label: 1988-03-14", items);
        Assert.Contains("image: profile_icon.png", items);
        Assert.Contains(LoggedOut, Run("tap Cerrar Sesión"));
        // Logging out sets the Login status to 0 and empties User.
        Assert.Equal((0, ""), (new SqliteServiceSettings().GetSetting("Login").Status, Setting("User")));
    }

    [Fact]
    public void J14_Paga_tu_pedido_lists_pending_orders_pays_and_calls()
    {
        Fresh(login: true);
        // Offline, the page shows a message; once online, the retry lists the two pending orders,
        // the amount and the payment reference.
        Assert.Contains("label: Pedidos pendientes no disponibles sin internet.", Run("offline", "menu Paga tu pedido"));
        var items = Items(Last("online", "tap Reintentar"));
        Assert.Equal(new[] { "label: PD-88121", "label: PD-88307" }, items.Where(i => i.StartsWith("label: PD-")));
        Assert.Contains("label: $2,420.00", items);
        Assert.Contains("label: 93000100234017", items);
        // After the confirm, the browser opens a payment address built from the order number and a
        // 24-character hex value.
        Assert.Contains("confirm: Pagar pedido: PD-88121: ¿Abrir navegador para pagar con tarjeta su pedido? [Sí/No]", Run("tap Paga ya"));
        Assert.Matches(@"open: https://raltezo\.example/payment/88121/[0-9a-f]{24}\n", Run("ok"));
        // One number is dialled directly; the other opens a messaging app link.
        Assert.Contains("dial: 8100000000", Run("tap 81-0000-0000"));
        Assert.Contains("open: whatsapp://send?phone=3300000000", Run("tap 33-0000-0000"));
    }

    [Fact]
    public void J15_Rastrea_tu_pedido_shows_the_status_and_history_of_a_waybill()
    {
        Fresh(login: true);
        var items = Items(Last("menu Rastrea tu pedido", "type Número de guía 8055241528464720099314", "tap Rastrear"));
        // SkipWhile drops everything before the status label. The indexes then read status,
        // origin, destination and "Historial", followed by the history from newest to oldest.
        var shown = items.SkipWhile(i => !i.StartsWith("label: Estatus")).ToList();
        Assert.Equal(("label: Estatus: EN_TRANSITO", "label: Destino: Guadalajara", "label: Historial"), (shown[0], shown[2], shown[3]));
        Assert.Equal("label: Origen: Ciudad de México (2026/12/10 10:15)", shown[1]);
        Assert.Equal(new[] { "label: 2026/12/11 07:05 - Llegada a centro de distribución - Guadalajara", "label: 2026/12/10 22:40 - En tránsito hacia el centro de distribución - Querétaro",
            "label: 2026/12/10 10:15 - Recolección en oficina - Ciudad de México" }, shown.Skip(4));
    }

    [Fact]
    public void J16_Notificaciones_lists_offers_links_refreshes_and_opens_on_a_push()
    {
        Fresh(login: true);
        // Each row reads title | body | date, newest first.
        Assert.Equal(new[] { "row 1: Horario navideño | El 24 y 31 de diciembre atendemos hasta las 14:00. | 12 Dec 2026 8:00 a. m.",
            "row 2: Tu pedido va en camino | Mira cómo rastrear tu guía en https://www.youtube.com/watch?v=rastreo88121 | 10 Dec 2026 4:45 p. m.",
            "row 3: Nuevo catálogo | Ya está disponible el catálogo Otoño Invierno 2026. | 01 Dec 2026 9:07 a. m." }, Items(Run("menu Notificaciones")));
        // Row 2's body holds a link, so tapping it asks first, and "ok" opens the link. Row 1 has
        // no link, so its text is shown in an alert.
        Run("row 2");
        Assert.Contains("open: https://www.youtube.com/watch?v=rastreo88121\n", Run("ok"));
        Assert.Contains("alert: Horario navideño: El 24 y 31 de diciembre atendemos hasta las 14:00.", Run("row 1", "ok"));
        // Removing an entry from the server data and pulling leaves two rows.
        Data(d => d["notifications"].AsArray().RemoveAt(3));
        Assert.Equal(2, Items(Run("pull")).Count);
        // A push received while another page is showing brings up Notifications.
        Assert.Contains("== Notificaciones (Notifications) ==", Run("menu Catalogos", "notify"));
        // Offline, the page shows an alert, and after "ok" a no-connection label with a retry
        // button. Retrying online must bring back the two rows without any error text.
        Assert.Contains("alert: Sin conexión: Conectate a internet y vuelve a intentarlo.", Run("offline", "menu Catalogos", "menu Notificaciones"));
        Assert.Equal(new[] { "label: No hay conexión", "button: Reintentar" }, Items(Last("ok")));
        var retried = Last("online", "tap Reintentar");
        Assert.DoesNotContain("error:", retried);
        Assert.Equal(2, Items(retried).Count(i => i.StartsWith("row ")));
        // Back on Notifications sends the app to the background instead of navigating.
        Assert.Contains("back: the app goes to the background", Run("back"));
    }

    [Fact]
    public void J17_Contacto_shows_the_offices_and_Condiciones_opens_the_policies()
    {
        Fresh();
        var items = Items(Run("menu Contacto"));
        // The filter keeps the office names in the order shown. The total count pins the rest of
        // the page at 28 items.
        Assert.Equal(new[] { "label: Corporativo Monterrey", "label: Oficinas Guadalajara", "label: CDMX" }, items.Where(i => i is "label: Corporativo Monterrey" or "label: Oficinas Guadalajara" or "label: CDMX"));
        Assert.Equal(28, items.Count);
        // On Android 8.1.0 the policies open in the browser, while the app stays on Catalogos.
        var s = Run("android 8.1.0", "menu Condiciones y Privacidad");
        Assert.Contains("open: https://tienda.example/politicas-del-sitio/\n", s);
        Assert.Contains("== Catálogos (MainGrid) ==", s);
    }

    [Fact]
    public void J18_Cerrar_sesion_clears_the_profile_unsubscribes_and_rebuilds_the_shell()
    {
        Fresh(login: true);
        Assert.Contains("== Catálogos (MainGrid) ==\n" + LoggedOut, Run("menu Cerrar Sesión"));
        // Logging out also empties Name and codebar, and drops the topic for user id 100234.
        Assert.Equal((0, "", "", ""), (new SqliteServiceSettings().GetSetting("Login").Status, Setting("User"), Setting("Name"), Setting("codebar")));
        Assert.DoesNotContain("100234", FirebaseMessaging.Instance.Topics);
    }

    [Fact]
    public void J19_Pages_a_caller_opens_sign_in_and_open_the_site()
    {
        Fresh(login: true);
        var token = Token();
        Run("android 8.1.0");
        // Each page opens a browser address made of its own path and the token, and returns with
        // back. The store web view loads its page inside the app with the same token.
        foreach (var (page, path) in new[] { ("PedidoRapido", "pedidorapido"), ("MiNegocio", "minegocio"), ("MiRed", "miredgeneral") })
            Assert.Contains($"open: https://www.tienda.example/comercio/acceso-url/{path}/{token}\n", Run("open " + page, "back"));
        Assert.Contains($"web: https://catalogs.example/comercio/acceso-app/{token}\n", Run("open ERaltezoWebViewPage"));
        NoPasswordInUrls();
        // With both hosts down, each page answers with the no-connection alert. The later steps
        // that close it, go back and open a catalog must leave no error text.
        Data(d => d["down"] = new JsonArray("tienda.example", "catalogs.example"));
        foreach (var page in new[] { "PedidoRapido", "MiNegocio", "MiRed" })
            Assert.Contains("alert: Sin conexión: Conectese a internet y vuelva a intentarlo", Run("back", "open " + page));
        Assert.DoesNotContain("error:", Run("ok", "back", "open ERaltezoWebViewPage", "back", "menu Catalogos", "tap 1"));
    }
}
