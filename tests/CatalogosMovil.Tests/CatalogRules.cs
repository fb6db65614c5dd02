namespace CatalogosMovil.Tests;

/// <summary>CatalogService.ProcessApiAsync: what a sync stores for each case, and the product links of a catalog's pages.</summary>
public class CatalogRules : AppTest
{
    public CatalogRules(AppFixture f) : base(f) { }

    /// <summary>
    /// Passes an origin (empty by default, "login" in one test) and a throwaway Label. Call blocks
    /// until the returned task finishes.
    /// </summary>
    static void Sync(string origin = "") => Call(New("CatalogService"), "ProcessApiAsync", origin, new Label());
    /// <summary>
    /// Leaves pages and a PagesLayouts HTML for the catalog in the store, and the tests read both
    /// back.
    /// </summary>
    static void BuildPages(int id) => Call(New("CatalogService"), "GeneratePagesAsync", id);
    /// <summary>
    /// Runs on a pool thread and waits. The tests use it to overwrite an already stored catalog and
    /// read the change back later.
    /// </summary>
    static void Save(Catalog c) => Task.Run(() => new SqliteService().InsertAsync(c)).Wait();

    static Catalog MarkDownloaded(int id)
    {
        BuildPages(id);
        var c = Stored(id);
        c.Descargado = true;
        Save(c);
        return c;
    }

    [Fact]
    public void A_new_catalog_is_stored_with_its_cover_and_one_the_server_dropped_is_deleted_with_its_files()
    {
        Fresh();
        Data(d =>
        {
            // Drops the third shipped catalog. The asserts below take it to be id 18, stored under
            // the folder HogaryCocina.
            d["catalogs"].AsArray().RemoveAt(2);
            d["catalogs"].AsArray().Add(JsonNode.Parse("""{"Id": 21, "Name": "Navidad Mágica", "Order": 4, "Version": 2, "CaratulaUrl": "https://cdn.example/catalogos/21/portada.jpg", "Pages": []}"""));
        });
        Sync();
        var c = Stored(21);
        Assert.Equal(("Navidad Mágica", 4, 2, "", false, false), (c.Name, c.Order, c.Version, c.ShareLink, c.Descargado, c.Actualizable));
        // The cover lives in a folder named after the catalog with spaces removed: "Navidad
        // Mágica" gives Home/NavidadMágica/NavidadMágica-caratula.jpg.
        Assert.Equal(F.Home + "/NavidadMágica/NavidadMágica-caratula.jpg", c.LocalUrl);
        Assert.True(File.Exists(c.LocalUrl));
        Assert.False(new SqliteService().ExistCatalog(18));
        Assert.False(Directory.Exists(F.Home + "/HogaryCocina"));
    }

    [Fact]
    public void A_newer_version_replaces_a_catalog_not_downloaded_and_an_unchanged_one_is_left_alone()
    {
        Fresh();
        // Catalog 12 gets pages first, so the later zero page count and empty layout show the
        // replacement dropped them. Marking 15's layout "kept" shows whether an unchanged catalog
        // was rewritten.
        BuildPages(12);
        var kept = Stored(15);
        kept.PagesLayouts = "kept";
        Save(kept);
        Data(d => d["catalogs"][0]["Version"] = 4);
        Sync();
        var c = Stored(12);
        Assert.Equal((4, 0, "", false), (c.Version, c.Pages.Count, c.PagesLayouts, c.Actualizable));
        Assert.Equal("kept", Stored(15).PagesLayouts);
    }

    [Fact]
    public void A_newer_version_of_a_downloaded_catalog_only_marks_it_actualizable()
    {
        Fresh();
        var layout = MarkDownloaded(12).PagesLayouts;
        Data(d => d["catalogs"][0]["Version"] = 4);
        Sync();
        var c = Stored(12);
        // Version 4 is recorded and the catalog is flagged Actualizable, but it stays downloaded
        // with its 4 pages and the same layout.
        Assert.Equal((4, true, true, 4, layout), (c.Version, c.Actualizable, c.Descargado, c.Pages.Count, c.PagesLayouts));
    }

    [Fact]
    public void A_sync_after_login_rewrites_every_catalog_and_keeps_the_downloads()
    {
        Fresh(login: true);
        var local = MarkDownloaded(12).Pages.Single(p => p.Id == 1202).LocalUrl;
        // With origin "login", version 3 is rewritten, the download flag survives and Actualizable
        // stays false.
        Sync("login");
        var c = Stored(12);
        Assert.Equal((3, true, false, 4), (c.Version, c.Descargado, c.Actualizable, c.Pages.Count));
        Assert.Contains($"<img src=\"{local}\" alt=\"Image\" class=\"ios media\" /><a href=\"https://store.example/comercio/acceso-producto/chamarra-acolchada-vino/4501/1/{Token()}\">", c.PagesLayouts);
    }

    [Fact]
    public void Object_not_found_wipes_the_catalogs_and_their_files_and_the_list_says_there_are_none()
    {
        Fresh();
        // A pull on the list screen with catalogVersion 4 and no catalogs must clear the store and
        // the files and show the empty message.
        Data(d => { d["catalogVersion"] = 4; d["catalogs"] = new JsonArray(); });
        Assert.Equal(new[] { "label: No hay catalogos disponibles en este momento." }, Items(Run("pull")));
        Assert.Empty(new SqliteService().GetAll());
        Assert.False(Directory.Exists(F.Home + "/CalzadoDama"));
    }

    [Fact]
    public void Page_links_of_an_opened_catalog_carry_the_login_token()
    {
        Fresh(login: true);
        var s = Run("menu Catalogos", "tap 1");
        var (link, token) = ("https://store.example/comercio/acceso-producto/", Token());
        var html = new SqliteService().GetPage(12);
        // The first page's zoom block ends in an empty anchor. Product links take the form
        // slug/productId/pageNumber/token.
        Assert.Contains("<div class=\"zoom\"><img src=\"https://cdn.example/catalogos/12/pagina-1.jpg\" alt=\"Image\" class=\"ios media\" /><a></a></div>", html);
        Assert.Contains($"<a href=\"{link}chamarra-acolchada-vino/4501/1/{token}\"><figcaption class=\"sec-h2-1\"></figcaption></a>" +
            $"<a href=\"{link}bufanda-tejida-gris/4502/1/{token}\"><figcaption class=\"sec-h2-2\"></figcaption></a></div>", html);
        Assert.Contains($"<a href=\"{link}botin-piel-negro/4610/2/{token}\"><figcaption class=\"sec-1\"></figcaption></a></div>", html);
        // The screen after opening the catalog reports six links, the first with the token.
        Assert.Contains($" 6 links: {link}chamarra-acolchada-vino/4501/1/{token} ", s);
        NoPasswordInUrls();
    }
}
