namespace CatalogosMovil.Tests;

/// <summary>PromotionsService's sync and the Public filter of the stored promotions.</summary>
public class PromotionRules : AppTest
{
    public PromotionRules(AppFixture f) : base(f) { }

    /// <summary>
    /// Blocks until the download task finishes. The Label is a throwaway the method requires.
    /// </summary>
    static void Download() => Call(New("PromotionsService"), "DownloadPromotions", new Label());

    [Fact]
    public void A_download_deletes_the_categories_promotions_and_details_the_server_dropped()
    {
        Fresh();
        Download();
        // The first download stores everything, and this edit drops one category, one promotion
        // and one detail before a second download, which must delete what is gone.
        Data(d =>
        {
            var categories = d["promotions"].AsArray();
            categories.RemoveAt(2);
            categories[0]["PromotionsApp"].AsArray().RemoveAt(1);
            categories[1]["PromotionsApp"][0]["PromotionsDetails"].AsArray().RemoveAt(1);
        });
        Download();
        var db = New("SqliteServicePromotions");
        // Order() is applied because the store's order is not under test.
        Assert.Equal(new[] { 3, 4 }, Call<IList<PromotionCategory>>(db, "GetAll").Select(c => c.Id).Order());
        Assert.Equal(new[] { 31, 41, 42 }, Call<IList<Promotion>>(db, "GetPromotions").Select(p => p.Id).Order());
        Assert.Equal(new[] { 311, 312, 411, 421 }, Call<IList<PromotionDetail>>(db, "GetPromotionDetails").Select(p => p.Id).Order());
    }

    /// <summary>
    /// Logged out, two of the four promotions are hidden. Logged in, all four show.
    /// </summary>
    [Theory]
    [InlineData(false, "Botines30%menos", "Envíogratis")]
    [InlineData(true, "Chamarras2x1", "Botines30%menos", "Envíogratis", "Puntosdobles")]
    public void Stored_promotions_are_filtered_by_the_Public_flag_only_when_logged_out(bool login, params string[] shown)
    {
        Fresh(login: login);
        Download();
        var items = Items(Run("menu Promociones"));
        // Only rows starting with "item " count, compared by their text after the first ": ".
        Assert.Equal(shown.Select(n => $"~/Promos/{n}-promo.jpg (tap)"), items.Where(i => i.StartsWith("item ")).Select(i => i[(i.IndexOf(": ") + 2)..]));
    }
}

/// <summary>TopicsService: the push topics on login and logout, and the fallback when the service fails.</summary>
public class TopicRules : AppTest
{
    public TopicRules(AppFixture f) : base(f) { }

    static HashSet<string> Topics => FirebaseMessaging.Instance.Topics.ToHashSet();

    [Fact]
    public void Login_drops_the_stored_topics_and_subscribes_and_stores_the_users()
    {
        Fresh();
        var db = New("SqliteServiceTopicsSubscribes");
        // A stored and subscribed topic and a stored User setting set up the state that login must
        // replace.
        Call(db, "Insert", new TopicsSubscribes { Topic = "zona_vieja" });
        FirebaseMessaging.Instance.SubscribeToTopic("zona_vieja");
        new SqliteServiceSettings().Insert(new UserSetting { Name = "User", Value = "jose", Status = 1 });
        new TopicsService().SetTopics("login");
        Assert.DoesNotContain("zona_vieja", Topics);
        // Superset lets the sets hold more topics. The stored set does not require "catalogos".
        Assert.Superset(new HashSet<string> { "catalogos", "promociones", "afiliada", "Distribuidora", "200517" }, Topics);
        Assert.Superset(new HashSet<string> { "promociones", "afiliada", "Distribuidora", "200517" }, Call<IList<TopicsSubscribes>>(db, "GetAll").Select(t => t.Topic).ToHashSet());
    }

    [Fact]
    public void Logout_unsubscribes_the_stored_topics_the_fixed_ones_and_the_user()
    {
        Fresh(login: true);
        // Extra live subscriptions that logout must also remove, while "catalogos" stays.
        foreach (var t in new[] { "Distribuidora", "maria" }) FirebaseMessaging.Instance.SubscribeToTopic(t);
        new TopicsService().SetTopics("logout");
        Assert.Empty(Topics.Intersect(new[] { "promociones", "afiliada", "Empresaria_Elite", "100234", "zona_centro", "Distribuidora", "maria" }));
        Assert.Contains("catalogos", Topics);
    }

    [Fact]
    public void When_the_topics_service_fails_login_subscribes_to_catalogos()
    {
        Fresh();
        FirebaseMessaging.Instance.UnsubscribeFromTopic("catalogos");
        // A data file of "{" cannot be parsed, which the test uses to make the topics request
        // fail.
        File.WriteAllText(F.DataFile, "{");
        var topics = new TopicsService();
        topics.SetTopics("login");
        Assert.Contains("catalogos", Topics);
        Assert.Equal("ok", topics.state);
        // Exactly one row, so the fallback neither skips nor duplicates "catalogos".
        Assert.Equal(1, Db<int>("select count(*) from TopicsSubscribes where Topic = 'catalogos'"));
    }
}

/// <summary>Notifications: the day-first date, public notices left out for a logged-out user (the logged-in list is
/// the job's test), and the list coming back after the empty view.</summary>
public class NotificationRules : AppTest
{
    public NotificationRules(AppFixture f) : base(f) { }

    [Fact]
    public void Logged_out_public_notices_are_left_out_and_dates_read_day_first()
    {
        // Only the non-public notice is listed. "2026-03-06 16:45:30" reads "06 Mar 2026 4:45 p.
        // m.": day first, 12-hour clock, no seconds.
        Fresh(d => d["notifications"] = JsonNode.Parse("""
            [{"Id": 1, "Title": "Aviso público", "Message": "Hola", "CreatedAt": "2026-03-05 09:07:00", "Publica": true},
             {"Id": 2, "Title": "Aviso interno", "Message": "Adiós", "CreatedAt": "2026-03-06 16:45:30", "Publica": false}]
            """));
        Assert.Equal(new[] { "row 1: Aviso interno | Adiós | 06 Mar 2026 4:45 p. m." }, Items(Run("menu Notificaciones")));
    }

    [Fact]
    public void A_notice_that_arrives_after_the_empty_view_shows_when_the_page_appears_again()
    {
        Fresh(d => d["notifications"] = new JsonArray());
        Assert.Equal(new[] { "label: No hay nuevas notificaciones" }, Items(Run("menu Notificaciones")));
        Data(d => d["notifications"] = JsonNode.Parse("""[{"Id": 3, "Title": "Aviso nuevo", "Message": "Hola", "CreatedAt": "2026-03-05 09:07:00", "Publica": false}]"""));
        // Leaving for Catalogos and coming back must reload the list. Last keeps only the
        // returning screen.
        Assert.Equal(new[] { "row 1: Aviso nuevo | Hola | 05 Mar 2026 9:07 a. m." }, Items(Last("menu Catalogos", "menu Notificaciones")));
    }

    [Fact]
    public void A_notice_mentioning_null_is_listed_and_a_failed_request_says_so()
    {
        // A message containing "null" must still be listed as it is.
        Fresh(d => d["notifications"] = JsonNode.Parse("""[{"Id": 4, "Title": "Video", "Message": "https://www.youtube.com/watch?v=null2026", "CreatedAt": "2026-03-05 09:07:00", "Publica": false}]"""));
        Assert.Equal(new[] { "row 1: Video | https://www.youtube.com/watch?v=null2026 | 05 Mar 2026 9:07 a. m." }, Items(Run("menu Notificaciones")));
        Data(d => d["down"] = new JsonArray("api.catalog-service.example"));
        var s = Run("menu Catalogos", "menu Notificaciones");
        Assert.Contains("alert: Sin conexión: Conectate a internet y vuelve a intentarlo.", s);
        Assert.DoesNotContain("error:", s);
    }
}
