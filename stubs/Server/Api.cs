// Stand-in for the app's remote services: the /api2/ endpoints, images and web pages, every answer computed from the data file read on each request.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandIn;

public static class Api
{
    public static string DataPath = "data.json";
    static readonly JsonSerializerOptions Out = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");
    static readonly string[] ImageExt = { ".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp", ".ico", ".svg" };
    const string NotFound = "Object not found";

    // What the app sent that a real service would keep: kept in memory for the run, shown at /_standin/log.
    static readonly object Gate = new();
    static readonly List<string> UnknownQuestions = new();
    static readonly List<string> PasswordRequests = new();
    static readonly List<string> AuthUrls = new();                      // the address of each sign-in, as a server's access log keeps it
    static readonly Dictionary<string, string> Avatars = new();          // afiliado -> avatar URL
    static readonly Dictionary<string, (byte[] Bytes, string Type)> Uploads = new(); // path -> image

    public static async Task Handle(HttpContext c)
    {
        try
        {
            string p = (c.Request.Path.Value ?? "/").TrimEnd('/').ToLowerInvariant();
            var d = Load();
            // A host (or host and path) the data lists under "down" drops the connection, as an unreachable service would.
            if (Arr(d, "down").Any(h => (c.Request.Host.Host + c.Request.Path.Value).StartsWith(h!.ToString(), StringComparison.OrdinalIgnoreCase))) { c.Abort(); return; }
            if (p.EndsWith("/service.asmx")) { await Carriers.Estafeta(c, d); return; }
            if (p.EndsWith("/xmlshippingservlet")) { await Carriers.Dhl(c, d); return; }
            if (p == "/_standin/log") { await Json(c, Log()); return; }
            if (p.StartsWith("/api2/") || p == "/api2") { await Api2(c, p[5..].TrimStart('/'), d); return; }
            if (ImageExt.Any(p.EndsWith)) { await Image(c, p); return; }
            await Page(c);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"stand-in error on {c.Request.Method} {c.Request.Host}{c.Request.Path}{c.Request.QueryString}: {e.Message}");
            if (!c.Response.HasStarted) await Json(c, Msg("Error del servicio simulado: " + e.Message), 500);
        }
    }

    // The data file is read anew for every request; a file caught half-written is read again.
    static JsonObject Load()
    {
        for (int i = 0; ; i++)
        {
            try
            {
                return JsonNode.Parse(File.ReadAllText(DataPath), null,
                    new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })!.AsObject();
            }
            catch (Exception) when (i < 20) { Thread.Sleep(50); }
        }
    }

    static async Task Api2(HttpContext c, string path, JsonObject d)
    {
        var q = c.Request.Query;
        if (!c.Request.Headers["X-App-API-Key"].SelectMany(v => (v ?? "").Split(',')).Any(v => v.Trim() == Str(d, "appKey")))
        {
            await Json(c, Msg("Invalid or missing X-App-API-Key"), 401);
            return;
        }
        switch (path)
        {
            case "catalog":
                if (q.ContainsKey("x")) await Json(c, new JsonObject { ["Version"] = Num(d, "catalogVersion") });
                else await Json(c, Catalogs(d, null));
                break;
            case "catalog/getcatalogbyid":
                await Json(c, Catalogs(d, q["id"].ToString()));
                break;
            case "pagelayouts":
                await Json(c, PageLayouts(d, q["id"].ToString()));
                break;
            case "auth":
                await Auth(c, d);
                break;
            case "auth/requestchangepasswordemail":
                await RecoverPassword(c, d);
                break;
            case "promotionapp":
                await Json(c, Promotions(d));
                break;
            case "profile/gettopicsbyafiliado":
                await Json(c, Topics(d, q["afiliado"].ToString()));
                break;
            case "notifications/getnotifications":
                await Json(c, Notifications(d, q["afiliado"].ToString()));
                break;
            case "report":
                await Report(c, d);
                break;
            case "profile/setavatar":
                await SetAvatar(c, d);
                break;
            case "profile/seturlavatar":
                await SetUrlAvatar(c, d);
                break;
            case "bot":
                await Bot(c, d);
                break;
            default:
                await Json(c, Msg($"No HTTP resource was found that matches the request URI '{c.Request.Path}'."), 404);
                break;
        }
    }

    // ---- catalogs ----

    // The catalog list (id == null) or the one catalog asked for, as an array; "Object not found" when empty.
    static JsonNode Catalogs(JsonObject d, string id)
    {
        var list = new JsonArray();
        foreach (var cat in Arr(d, "catalogs").OrderBy(x => Num(x, "Order")))
        {
            if (id != null && Str(cat, "Id") != id.Trim()) continue;
            var o = cat!.DeepClone().AsObject();
            var pages = new JsonArray();
            foreach (var pg in Arr(cat, "Pages").OrderBy(x => Num(x, "Order")))
            {
                var po = pg!.DeepClone().AsObject();
                po.Remove("Links");
                po["CatalogId"] = cat["Id"]!.DeepClone();
                po["PageLayoutId"] ??= 1;
                pages.Add(po);
            }
            o["NumberPages"] = pages.Count;
            o["Pages"] = pages;
            o["ShareLink"] ??= "";
            list.Add(o);
        }
        return list.Count == 0 ? NotFound : list;
    }

    // The product links of one page; null when the page has none (the app tests the text for "null").
    static JsonNode PageLayouts(JsonObject d, string pageId)
    {
        foreach (var cat in Arr(d, "catalogs"))
            foreach (var pg in Arr(cat, "Pages"))
            {
                if (Str(pg, "Id") != pageId.Trim()) continue;
                var links = new JsonArray();
                int n = 1;
                foreach (var l in Arr(pg, "Links"))
                {
                    var o = l!.DeepClone().AsObject();
                    o["Id"] ??= Num(pg, "Id") * 100 + n;
                    o["PageId"] = pg!["Id"]!.DeepClone();
                    o["Order"] ??= n++;
                    links.Add(o);
                }
                return links.Count == 0 ? null : links;
            }
        return null;
    }

    // ---- users ----

    static async Task Auth(HttpContext c, JsonObject d)
    {
        var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
        lock (Gate) AuthUrls.Add($"{c.Request.Method} {c.Request.Host}{c.Request.Path}{c.Request.QueryString}");
        string user = c.Request.Query["user"].ToString(), pass = c.Request.Query["password"].ToString();
        if (user == "" && form != null) user = form["user"].ToString();
        if (pass == "" && form != null) pass = form["password"].ToString();
        var u = UserByName(d, user);
        if (u == null || pass == "" || Str(u, "password") != pass)
        {
            await Json(c, Msg("Invalid username and/or password"), 400);
            return;
        }
        await Json(c, Profile(u));
    }

    static JsonObject Profile(JsonNode u)
    {
        var o = u.DeepClone().AsObject();
        o.Remove("password");
        o.Remove("topics");
        string name = (Str(u, "first_name") + " " + Str(u, "last_name")).Trim();
        o["access_token"] = Token(u);
        o["token_type"] = "bearer";
        // expires_in is a fixed number that nothing here checks: UserByToken accepts the token for
        // as long as the user's afiliado and password in the data file stay the same, however much
        // time has passed.
        o["expires_in"] = 86399;
        lock (Gate) if (Avatars.TryGetValue(Str(u, "afiliado"), out var a)) o["UrlAvatar"] = a;
        o["UrlAvatar"] ??= "";
        var paynet = (o["fichaPagoPaynet"] as JsonObject) ?? new JsonObject();
        paynet["idClient"] ??= u["idClient"]?.DeepClone();
        paynet["user"] ??= Str(u, "afiliado");
        paynet["name"] ??= name;
        paynet["reference"] ??= "";
        paynet["codebar"] ??= "";
        o["fichaPagoPaynet"] = paynet;
        foreach (var (block, keys) in new[] { ("fichaPagoBanamex", new[] { "branch_office", "account_number", "reference" }),
                                              ("fichaPagoTranferencia", new[] { "ClabeInterbancaria", "name", "reference" }) })
        {
            var b = (o[block] as JsonObject) ?? new JsonObject();
            foreach (var k in keys) b[k] ??= "";
            o[block] = b;
        }
        foreach (var k in new[] { "first_name", "last_name", "category", "cellphone", "email", "status_description", "fnacimiento" }) o[k] ??= "";
        return o;
    }

    // A token that follows from the user's number and password: it stays valid across restarts and ends when the password changes.
    static string Token(JsonNode u) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("token|" + Str(u, "afiliado") + "|" + Str(u, "password")))).ToLowerInvariant()[..32];

    static JsonNode UserByName(JsonObject d, string name)
    {
        name = (name ?? "").Trim();
        if (name == "") return null;
        return Arr(d, "users").FirstOrDefault(u => string.Equals(Str(u, "user"), name, StringComparison.OrdinalIgnoreCase) || Str(u, "afiliado") == name);
    }

    static JsonNode UserByToken(HttpContext c, JsonObject d)
    {
        string t = c.Request.Headers["X-User-Access-Token"].ToString().Trim();
        return t == "" ? null : Arr(d, "users").FirstOrDefault(u => Token(u!) == t);
    }

    static async Task RecoverPassword(HttpContext c, JsonObject d)
    {
        var q = c.Request.Query;
        string email = q["email"].ToString().Trim(), cel = Digits(q["celular"].ToString()), afil = q["afiliado"].ToString().Trim();
        var u = Arr(d, "users").FirstOrDefault(x =>
            ((email != "" && string.Equals(Str(x, "email"), email, StringComparison.OrdinalIgnoreCase)) ||
             (cel.Length >= 10 && Digits(Str(x, "cellphone")).EndsWith(cel))) &&
            (afil == "" || afil == Str(x, "afiliado") || string.Equals(afil, Str(x, "user"), StringComparison.OrdinalIgnoreCase)));
        if (u == null)
        {
            await Json(c, Msg("No existe una cuenta con ese correo o WhatsApp"), 404);
            return;
        }
        string via = email != "" && string.Equals(Str(u, "email"), email, StringComparison.OrdinalIgnoreCase) ? "email " + email : "WhatsApp " + cel;
        lock (Gate) PasswordRequests.Add($"{Str(u, "afiliado")} by {via}");
        // The reply says the request was sent, but no email or WhatsApp message goes out. The
        // request is only recorded in PasswordRequests, where /_standin/log shows it.
        await Json(c, Msg("Solicitud enviada por " + via));
    }

    static async Task Report(HttpContext c, JsonObject d)
    {
        var u = UserByToken(c, d);
        if (u == null) { await Json(c, Msg("Authorization has been denied for this request."), 401); return; }
        if (!string.Equals(c.Request.Query["name"].ToString(), "PedidosPendientesPago", StringComparison.OrdinalIgnoreCase))
        {
            await Json(c, NotFound);
            return;
        }
        var list = new JsonArray();
        foreach (var o in Arr(d, "orders").Where(o => Str(o, "afiliado") == Str(u, "afiliado")))
        {
            decimal total = Dec(o, "total"), paid = Dec(o, "pagado"), due = total - paid;
            if (due <= 0) continue;
            string id = Str(o, "idPedido");
            list.Add(new JsonObject
            {
                ["idPedido"] = o!["idPedido"]!.DeepClone(),
                ["folio_Pedido"] = Str(o, "folio_Pedido"),
                ["fecha_Pedido"] = Str(o, "fecha_Pedido"),
                ["fecha_Vence"] = Str(o, "fecha_Vence"),
                ["total"] = total.ToString("N2", CultureInfo.InvariantCulture),
                ["por_pagar"] = due.ToString("N2", CultureInfo.InvariantCulture),
                ["esCredito"] = o["esCredito"]?.GetValueKind() == JsonValueKind.True || Str(o, "esCredito").Equals("true", StringComparison.OrdinalIgnoreCase) ? "true" : "false",
                ["orderToken"] = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("order|" + id + "|" + Str(u, "afiliado")))).ToLowerInvariant()[..24],
            });
        }
        await Json(c, list);
    }

    static async Task SetAvatar(HttpContext c, JsonObject d)
    {
        string idClient = c.Request.Query["idClient"].ToString().Trim();
        var u = Arr(d, "users").FirstOrDefault(x => idClient != "" && Str(x, "idClient") == idClient);
        if (u == null) { await Json(c, Msg("Cliente no encontrado"), 404); return; }
        var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
        var file = form?.Files.FirstOrDefault();
        if (file == null || file.Length == 0) { await Json(c, Msg("No se recibió ninguna imagen"), 400); return; }
        using var ms = new MemoryStream();
        await file.CopyToAsync(ms);
        string ext = Path.GetExtension(file.FileName.Trim('"')).ToLowerInvariant();
        if (!ImageExt.Contains(ext)) ext = ".jpg";
        string path;
        lock (Gate)
        {
            path = $"/uploads/avatars/{Str(u, "afiliado")}-{Uploads.Count + 1}{ext}";
            Uploads[path] = (ms.ToArray(), file.ContentType ?? "application/octet-stream");
        }
        // The returned address uses the reserved .example host, so nothing outside serves it.
        // Image serves the stored bytes only when a request for that same path reaches this
        // server.
        await Json(c, "https://cdn.example" + path);
    }

    static async Task SetUrlAvatar(HttpContext c, JsonObject d)
    {
        var u = UserByToken(c, d);
        if (u == null) { await Json(c, Msg("Authorization has been denied for this request."), 401); return; }
        string url = c.Request.Query["url_avatar"].ToString().Trim();
        if (!Uri.TryCreate(url, UriKind.Absolute, out _)) { await Json(c, Msg("url_avatar no es una dirección válida"), 400); return; }
        lock (Gate) Avatars[Str(u, "afiliado")] = url;
        await Json(c, new JsonObject { ["Message"] = "Avatar actualizado", ["UrlAvatar"] = url });
    }

    // ---- promotions, topics, notifications ----

    static JsonNode Promotions(JsonObject d)
    {
        var list = new JsonArray();
        foreach (var cat in Arr(d, "promotions").OrderBy(x => Num(x, "Order")))
        {
            var o = cat!.DeepClone().AsObject();
            var promos = new JsonArray();
            foreach (var pr in Arr(cat, "PromotionsApp").OrderBy(x => Num(x, "Order")))
            {
                var po = pr!.DeepClone().AsObject();
                po["Publica"] = po["Publica"]?.GetValueKind() == JsonValueKind.True;
                var details = new JsonArray();
                foreach (var de in Arr(pr, "PromotionsDetails").OrderBy(x => Num(x, "Order")))
                {
                    var dobj = de!.DeepClone().AsObject();
                    dobj["PromotionId"] = pr["Id"]!.DeepClone();
                    details.Add(dobj);
                }
                po["PromotionsDetails"] = details;
                po["PromotionCategoryId"] = cat["Id"]!.DeepClone();
                promos.Add(po);
            }
            o["PromotionsApp"] = promos;
            list.Add(o);
        }
        return list.Count == 0 ? NotFound : list;
    }

    // "public" (or anyone unknown) gets the public topics; a user gets the users' topics, its category, its number and its own.
    static JsonNode Topics(JsonObject d, string afiliado)
    {
        var u = UserByName(d, afiliado);
        var t = d["topics"];
        var names = new List<string>();
        if (u == null) names.AddRange(Arr(t, "public").Select(x => x!.ToString()));
        else
        {
            names.AddRange(Arr(t, "users").Select(x => x!.ToString()));
            if (Str(u, "category") != "") names.Add(Str(u, "category").Replace(' ', '_'));
            names.Add(Str(u, "afiliado"));
            names.AddRange(Arr(u, "topics").Select(x => x!.ToString()));
        }
        return new JsonArray(names.Where(n => n != "").Distinct().Select(n => (JsonNode)n).ToArray());
    }

    // Public notices for everyone; the others only for the users they name (by number or category), or all users when they name none.
    static JsonNode Notifications(JsonObject d, string afiliado)
    {
        var u = UserByName(d, afiliado);
        var list = new JsonArray();
        foreach (var n in Arr(d, "notifications").OrderByDescending(x => When(x)))
        {
            bool pub = n!["Publica"]?.GetValueKind() == JsonValueKind.True;
            if (!pub)
            {
                // A notice that names users or categories goes to them alone; one that names none goes to everyone.
                var to = Arr(n, "afiliados").Select(x => x!.ToString()).ToList();
                var cats = Arr(n, "categories").Select(x => x!.ToString()).ToList();
                if ((to.Count > 0 || cats.Count > 0) && (u == null || (!to.Contains(Str(u, "afiliado")) && !cats.Contains(Str(u, "category"))))) continue;
            }
            var w = When(n);
            int h = w.Hour % 12 == 0 ? 12 : w.Hour % 12;
            var o = new JsonObject
            {
                ["Id"] = n["Id"]!.DeepClone(),
                ["Title"] = Str(n, "Title"),
                ["Message"] = Str(n, "Message"),
                ["CreatedAt"] = $"{w.Day}/{w.Month}/{w.Year} {h}:{w:mm}:{w:ss} {(w.Hour < 12 ? "a. m." : "p. m.")}",
                ["Publica"] = pub,
            };
            list.Add(o);
        }
        return list;
    }

    static DateTime When(JsonNode n) =>
        DateTime.TryParse(Str(n, "CreatedAt"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var w) ? w : DateTime.MinValue;

    // ---- assistant ----

    static async Task Bot(HttpContext c, JsonObject d)
    {
        var q = c.Request.Query;
        var bot = d["bot"];
        if (q.ContainsKey("text"))
        {
            string text = q["text"].ToString();
            // A question sent with "text" only gets a fixed acknowledgement. It is kept in
            // UnknownQuestions for the run and is never used in later intent matching.
            lock (Gate) UnknownQuestions.Add(text);
            await Json(c, Msg("Pregunta registrada"));
            return;
        }
        string msg = q["msg"].ToString();
        var words = Words(msg);
        JsonNode best = null;
        int bestScore = 0;
        foreach (var intent in Arr(bot, "intents"))
        {
            var keys = Arr(intent, "words").SelectMany(w => Words(w!.ToString())).ToHashSet();
            int score = words.Count(keys.Contains);
            if (score > bestScore) { best = intent; bestScore = score; }
        }
        string name = best == null ? "Default Fallback Intent" : Str(best, "name");
        var messages = new JsonArray();
        var texts = best == null ? Arr(bot, "fallback") : Arr(best, "texts");
        foreach (var t in texts)
            messages.Add(new JsonObject { ["Card"] = new JsonObject(), ["Text"] = new JsonObject { ["Text_"] = new JsonArray((JsonNode)t!.ToString()) } });
        if (best != null)
            foreach (var card in Arr(best, "cards"))
            {
                var co = new JsonObject { ["Title"] = Str(card, "Title"), ["Subtitle"] = Str(card, "Subtitle"), ["ImageUri"] = Str(card, "ImageUri"), ["Buttons"] = new JsonArray() };
                foreach (var b in Arr(card, "Buttons"))
                    co["Buttons"]!.AsArray().Add(new JsonObject { ["Text"] = Str(b, "Text"), ["Postback"] = Str(b, "Postback") });
                messages.Add(new JsonObject { ["Card"] = co, ["Text"] = new JsonObject { ["Text_"] = new JsonArray() } });
            }
        if (messages.Count == 0)
            messages.Add(new JsonObject { ["Card"] = new JsonObject(), ["Text"] = new JsonObject { ["Text_"] = new JsonArray((JsonNode)"…") } });
        string slug = string.Join("-", Words(name));
        await Json(c, new JsonObject
        {
            ["ResponseId"] = Guid.NewGuid().ToString(),
            ["QueryResult"] = new JsonObject
            {
                ["QueryText"] = msg,
                ["LanguageCode"] = "es",
                ["Intent"] = new JsonObject { ["Name"] = "projects/asistente/agent/intents/" + slug, ["DisplayName"] = name, ["IsFallback"] = best == null },
                ["IntentDetectionConfidence"] = best == null ? 1.0 : Math.Round(Math.Min(1.0, 0.5 + 0.25 * bestScore), 2),
                ["FulfillmentText"] = texts.FirstOrDefault()?.ToString() ?? "",
                ["FulfillmentMessages"] = messages,
            },
        });
    }

    // Lower case, accents dropped, split on anything not a letter or digit.
    static List<string> Words(string s)
    {
        var sb = new StringBuilder();
        foreach (char ch in (s ?? "").ToLowerInvariant())
        {
            int i = "áàäâéèëêíìïîóòöôúùüûñç".IndexOf(ch);
            sb.Append(i >= 0 ? "aaaaeeeeiiiioooouuuunc"[i] : char.IsLetterOrDigit(ch) ? ch : ' ');
        }
        return sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    // ---- images and pages ----

    static Task Image(HttpContext c, string p)
    {
        (byte[] Bytes, string Type) img;
        bool stored;
        lock (Gate) stored = Uploads.TryGetValue(p, out img);
        c.Response.ContentType = stored ? img.Type : "image/png";
        c.Response.Headers.CacheControl = "no-cache";
        // An image path with nothing uploaded under it still gets status 200 and BlankPng, rather
        // than a not-found answer.
        return c.Response.Body.WriteAsync(stored ? img.Bytes : BlankPng).AsTask();
    }

    // Web-view and browser pages need no real content; a login page carries the fields the app fills in.
    static Task Page(HttpContext c)
    {
        string where = WebUtility.HtmlEncode(c.Request.Host.Host + c.Request.Path + c.Request.QueryString);
        bool login = c.Request.Path.Value!.Contains("login", StringComparison.OrdinalIgnoreCase);
        string body = login
            ? "<form id=\"formLogin\" method=\"post\"><input id=\"username\" name=\"username\"><input id=\"password\" name=\"password\" type=\"password\">" +
              "<input id=\"IsInApp\" name=\"IsInApp\" type=\"hidden\"><input id=\"IsOnlyPublic\" name=\"IsOnlyPublic\" type=\"hidden\"><button>Iniciar sesión</button></form>"
            : "<p>Página de muestra del servicio simulado.</p>";
        // Like any web shop, the site gives each new visitor a session cookie.
        if (!c.Request.Cookies.ContainsKey("sesion")) c.Response.Cookies.Append("sesion", Guid.NewGuid().ToString("N"));
        c.Response.ContentType = "text/html; charset=utf-8";
        // Every path not handled above gets this placeholder page with status 200. A login form
        // posted back here lands on the same path and gets the same form again, so no sign-in
        // takes place.
        return c.Response.WriteAsync($"<!DOCTYPE html><html lang=\"es\"><head><meta charset=\"utf-8\"><title>{where}</title></head><body><h1>{where}</h1>{body}</body></html>");
    }

    static JsonObject Log()
    {
        lock (Gate)
            return new JsonObject
            {
                ["unknownQuestions"] = new JsonArray(UnknownQuestions.Select(x => (JsonNode)x).ToArray()),
                ["passwordRequests"] = new JsonArray(PasswordRequests.Select(x => (JsonNode)x).ToArray()),
                ["authUrls"] = new JsonArray(AuthUrls.Select(x => (JsonNode)x).ToArray()),
                ["avatars"] = new JsonObject(Avatars.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value))),
                ["uploads"] = new JsonArray(Uploads.Keys.Select(k => (JsonNode)("https://cdn.example" + k)).ToArray()),
            };
    }

    // ---- helpers ----

    static Task Json(HttpContext c, JsonNode n, int status = 200)
    {
        c.Response.StatusCode = status;
        c.Response.ContentType = "application/json; charset=utf-8";
        return c.Response.WriteAsync(n == null ? "null" : n.ToJsonString(Out));
    }

    static JsonObject Msg(string m) => new() { ["Message"] = m };
    internal static IEnumerable<JsonNode> Arr(JsonNode n, string key) => (n?[key] as JsonArray) ?? new JsonArray();
    internal static string Str(JsonNode n, string key) => n?[key] is JsonValue v ? (v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString()) : "";
    static decimal Dec(JsonNode n, string key) => decimal.TryParse(Str(n, key), NumberStyles.Number, CultureInfo.InvariantCulture, out var x) ? x : 0;
    static int Num(JsonNode n, string key) => int.TryParse(Str(n, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var x) ? x : 0;
    static string Digits(string s) => new((s ?? "").Where(char.IsDigit).ToArray());
}
