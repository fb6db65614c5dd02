namespace CatalogosMovil.Tests;

/// <summary>Bot: card replies, links in text replies, the fallback report, empty input and no connection.</summary>
public class BotRules : AppTest
{
    public BotRules(AppFixture f) : base(f) { }

    /// <summary>
    /// Only the screen after the last command is kept. Skip(2) and SkipLast(2) drop the first two
    /// and last two numbered elements, leaving the ones the tests treat as the reply.
    /// </summary>
    List<string> Ask(string question) => Items(Last("menu Asistente", "type Haz tu consulta " + question, "send Haz tu consulta")).Skip(2).SkipLast(2).ToList();

    [Fact]
    public void A_card_reply_shows_image_title_and_subtitle_and_its_button_opens_the_link()
    {
        Fresh();
        Assert.Equal(new[] { "image: https://cdn.example/bot/otono-invierno.jpg", "label: Otoño Invierno 2026", "label: La nueva temporada ya está aquí.", "label: <icon f35d> (tap)", "label: Ver catálogo" },
            Ask("cual es el catalogo vigente"));
        // Tapping the card's tappable element must put the card's link on an open: line.
        Assert.Contains("open: https://catalogos.example/catalogo/otono-invierno-2026\n", Run("tap 6"));
    }

    [Fact]
    public void A_link_in_a_text_reply_becomes_click_aqui()
    {
        // The second intent's first text is given a URL. The expected label has the URL swapped
        // for "click aquí" and keeps a trailing space, which the exact match requires.
        Fresh(d => d["bot"]["intents"][1]["texts"][0] = "Llena tu solicitud en https://www.yumpu.com/afiliate/solicitud y te llamamos.");
        Assert.Equal(new[] { "label: Llena tu solicitud en click aquí y te llamamos. " }, Ask("quiero afiliarme"));
    }

    [Fact]
    public void An_unknown_question_is_reported_and_gets_the_fallback_reply()
    {
        Fresh();
        Assert.Equal(new[] { "label: Disculpa, no entendí tu pregunta. ¿Puedes escribirla de otra forma?" }, Ask("venden mascotas"));
        Assert.Contains("venden mascotas", Get("https://catalogs-api.example/_standin/log")["unknownQuestions"].AsArray().Select(q => (string)q));
    }

    [Fact]
    public void A_second_question_sent_during_a_reply_gets_both_replies_and_no_typing_left()
    {
        Fresh();
        Run("menu Asistente");
        // Both questions are set and completed inside one main-thread call, so the second goes out
        // while the first reply is still pending.
        MainThread.InvokeOnMainThreadAsync(() =>
        {
            var entry = P.CurrentPage.GetVisualTreeDescendants().OfType<Entry>().Single();
            foreach (var question in new[] { "quiero afiliarme", "cual es el horario" })
            {
                entry.Text = question;
                ((IEntryController)entry).SendCompleted();
            }
        }).Wait();
        // After the wait, no typing indicator (dots.gif) may remain, and the labels of both
        // replies together must number three.
        var items = Items(Run("wait 6"));
        Assert.DoesNotContain(items, i => i.Contains("dots.gif"));
        Assert.Equal(3, items.Count(i => i.StartsWith("label: Para afiliarte") || i.StartsWith("label: Atendemos") || i.StartsWith("label: También")));
    }

    [Fact]
    public void Empty_input_is_ignored_and_offline_gets_an_apology()
    {
        Fresh();
        // An empty send adds nothing, so the screen stays at three elements.
        Assert.Equal(3, Items(Last("menu Asistente", "send Haz tu consulta")).Count);
        Run("offline");
        Assert.Equal(new[] { "label: Lo siento, pero no puedo ayudarte si no estas conectado/a a internet." }, Ask("hola"));
    }
}
