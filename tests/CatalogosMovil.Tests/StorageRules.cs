/*
 * Checks the insert-or-update rule of four SQLite services. Each test inserts twice or more with
 * the same key, reads the data back, and expects a single row holding the latest values.
 * Promotions and topics are reached by name through New and Call.
 */
namespace CatalogosMovil.Tests;

/// <summary>The app's SQLite services: a first insert adds, a later one with the same key updates.</summary>
public class StorageRules : AppTest
{
    public StorageRules(AppFixture f) : base(f) { }

    [Fact]
    public void Catalog_insert_adds_a_row_then_updates_it_and_adds_or_updates_its_pages()
    {
        Fresh();
        var db = new SqliteService();
        // Each asynchronous insert is waited on before the next one starts, so the updates land in
        // the order written.
        Task.Run(() => db.InsertAsync(new Catalog { Id = 30, Name = "Nuevo", Pages = new() })).Wait();
        Task.Run(() => db.InsertAsync(new Catalog { Id = 30, Name = "Otro", Pages = new() { new() { Id = 3001, CatalogId = 30, PageUrl = "a" } } })).Wait();
        // Page 3001 already exists and is updated to "b", while 3002 is new and is added, all
        // under one catalog row.
        Task.Run(() => db.InsertAsync(new Catalog { Id = 30, Name = "Otro", Pages = new() { new() { Id = 3001, CatalogId = 30, PageUrl = "b" }, new() { Id = 3002, CatalogId = 30, PageUrl = "c" } } })).Wait();
        var c = Stored(30);
        Assert.Equal("Otro", c.Name);
        Assert.Equal(new[] { "b", "c" }, c.Pages.OrderBy(p => p.Id).Select(p => p.PageUrl));
        Assert.Single(db.GetAll(), x => x.Id == 30);
    }

    [Fact]
    public void Setting_insert_adds_by_name_then_updates_the_same_row()
    {
        Fresh();
        var db = new SqliteServiceSettings();
        db.Insert(new UserSetting { Name = "Email", Value = "a@correo.example", Status = 1 });
        // The same Name updates the existing row, including setting Status down to 0.
        db.Insert(new UserSetting { Name = "Email", Value = "b@correo.example", Status = 0 });
        Assert.Equal(("b@correo.example", 0), (db.GetSetting("Email").Value, db.GetSetting("Email").Status));
        Assert.Single(db.GetAll(), x => x.Name == "Email");
    }

    [Fact]
    public void Promotion_insert_stores_the_children_then_updates_and_adds_them()
    {
        Fresh();
        var db = New("SqliteServicePromotions");
        // Every promotion gets one detail whose id is the promotion id times 10, so promotion 91
        // has detail 910.
        static PromotionCategory Category(string name, params (int Id, string Name, string Detail)[] promos) => new()
        {
            Id = 9, Name = name,
            Promotions = promos.Select(p => new Promotion { Id = p.Id, Name = p.Name, PromotioncategoryId = 9,
                PromotionDetails = new() { new() { Id = p.Id * 10, PromotionId = p.Id, Description = p.Detail } } }).ToList(),
        };
        Call(db, "Insert", Category("A", (91, "P1", "d1")));
        // The second insert renames category 9, updates promotion 91 and its detail 910, and adds
        // 92 with detail 920.
        Call(db, "Insert", Category("B", (91, "P1b", "d1b"), (92, "P2", "d2")));
        var category = Call<IList<PromotionCategory>>(db, "GetAll").Single(c => c.Id == 9);
        Assert.Equal("B", category.Name);
        Assert.Equal(new[] { "P1b", "P2" }, category.Promotions.OrderBy(p => p.Id).Select(p => p.Name));
        Assert.Equal(new[] { "d1b", "d2" }, Call<IList<PromotionDetail>>(db, "GetPromotionDetails").OrderBy(d => d.Id).Select(d => d.Description));
    }

    [Fact]
    public void Topic_insert_keeps_one_row_per_topic_and_the_list_leaves_out_catalogos()
    {
        Fresh();
        var db = New("SqliteServiceTopicsSubscribes");
        // The duplicate zona_norte is stored once. "catalogos" is stored, as the raw count shows,
        // but GetAll leaves it out.
        foreach (var t in new[] { "zona_norte", "zona_norte", "catalogos" }) Call(db, "Insert", new TopicsSubscribes { Topic = t });
        Assert.Equal(new[] { "zona_norte" }, Call<IList<TopicsSubscribes>>(db, "GetAll").Select(t => t.Topic));
        Assert.Equal(1, Db<int>("select count(*) from TopicsSubscribes where Topic = 'catalogos'"));
    }
}
