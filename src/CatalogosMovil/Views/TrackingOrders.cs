/*
 * Builds a tracking page in code. Each tap on Rastrear sends the typed waybill number over one
 * shared HttpClient to one of two carriers' XML services. The _dhl flag, which only SelectCarrier
 * sets, picks the carrier. DhlRequest or EstafetaRequest builds the request body through
 * Serialize, and ReadDhl or ReadEstafeta parses the reply. Each reader either returns an error
 * text or fills a list of lines. Rastrear_Clicked then shows that error as an alert, or turns each
 * line into a Label under results. The request builders and readers are static and use no page
 * state, so each can run on its own strings.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using CatalogosMovil.Helpers;
using CatalogosMovil.Helpers.EstafetaXml;
using CatalogosMovil.Helpers.EstafetaXmlResponse;
using Controls.UserDialogs.Maui;
using ServicioDHL;

namespace CatalogosMovil.Views;

/// <summary>
/// Page where the user picks a carrier, types a waybill number and sees its tracking status and
/// history as the carrier's XML service reports them. All content is built in code.
/// </summary>
public class TrackingOrders : ContentPage
{
    /// <summary>
    /// Rastrear_Clicked posts to one of these endpoints, chosen by _dhl at the moment of the tap.
    /// </summary>
    const string EstafetaUrl = "https://tracking.estafeta.example/Service.asmx";
    const string DhlUrl = "https://xmlpi.dhl.example/XMLShippingServlet";
    /// <summary>
    /// Used both to write the Estafeta request envelope and to find Body in its reply. A different
    /// value would make ReadEstafeta find no Body.
    /// </summary>
    const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

    /// <summary>
    /// Static, so every instance of this page uses the same client.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();

    /// <summary>
    /// Read only when a search starts, so switching carrier between searches leaves the results of
    /// the last search on screen until the next tap.
    /// </summary>
    private bool _dhl = false;
    private Button estafeta = new Button();
    private Button dhl = new Button();
    /// <summary>
    /// Holds the waybill number that Rastrear_Clicked trims and sends.
    /// </summary>
    private Entry guia = new Entry();
    /// <summary>
    /// Cleared at the start of every search and refilled with one Label per line.
    /// </summary>
    private StackLayout results = new StackLayout();

    public TrackingOrders()
    {
        Visual = VisualMarker.Default;
        BackgroundColor = Colors.White;
        Title = "Rastrea tu pedido";

        estafeta.Text = "Estafeta";
        dhl.Text = "DHL";
        // Both carrier buttons share size and border, and SelectCarrier then sets only their
        // colours.
        foreach (var carrier in new[] { estafeta, dhl })
        {
            carrier.WidthRequest = 120;
            carrier.BorderWidth = 2;
            carrier.BorderColor = Colors.Black;
            carrier.CornerRadius = 0;
        }
        estafeta.Clicked += (s, e) => SelectCarrier(false);
        dhl.Clicked += (s, e) => SelectCarrier(true);
        // Starts with Estafeta selected, so _dhl and the button colours agree before the first
        // tap.
        SelectCarrier(false);

        guia.Placeholder = "Número de guía";
        guia.PlaceholderColor = Colors.Gray;
        guia.TextColor = Colors.Black;
        guia.BackgroundColor = Colors.White;

        Button rastrear = new Button();
        rastrear.Text = "Rastrear";
        rastrear.Margin = new Thickness(0, 10, 0, 0);
        rastrear.BackgroundColor = Colors.Black;
        rastrear.TextColor = Colors.White;
        rastrear.CornerRadius = 0;
        rastrear.Clicked += Rastrear_Clicked;

        StackLayout carriers = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10, HorizontalOptions = LayoutOptions.Center };
        carriers.Children.Add(estafeta);
        carriers.Children.Add(dhl);

        results.Margin = new Thickness(0, 15, 0, 0);

        StackLayout layout = new StackLayout { Padding = 20 };
        layout.Children.Add(new Label { Text = "Rastrea tu pedido", FontSize = 25, TextColor = Color.FromArgb("7a2953"), Padding = 10 });
        layout.Children.Add(carriers);
        layout.Children.Add(guia);
        layout.Children.Add(rastrear);
        layout.Children.Add(results);

        // The ScrollView lets a long history list scroll below the form.
        Content = new ScrollView { Content = layout };
    }

    /// <summary>
    /// The selected carrier's button is drawn black with white text, the other one white.
    /// </summary>
    private void SelectCarrier(bool isDhl)
    {
        // The flag and the colours change together, so the button that looks selected is always
        // the carrier that gets asked.
        _dhl = isDhl;
        estafeta.BackgroundColor = isDhl ? Colors.White : Colors.Black;
        estafeta.TextColor = isDhl ? Colors.Black : Colors.White;
        dhl.BackgroundColor = isDhl ? Colors.Black : Colors.White;
        dhl.TextColor = isDhl ? Colors.White : Colors.Black;
    }

    /// <summary>
    /// Checks connectivity, then requires a number, then asks the selected carrier. Previous
    /// results are cleared on every search; a carrier's error answer is shown as an alert.
    /// </summary>
    private async void Rastrear_Clicked(object sender, EventArgs e)
    {
        // No request is built without internet access, and that case only shows an alert.
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            if (!string.IsNullOrWhiteSpace(guia.Text))
            {
                // Old results are cleared before the call. A failed or rejected search therefore
                // leaves the list empty rather than showing the previous waybill.
                results.Children.Clear();
                UserDialogs.Instance.ShowLoading("Rastreando pedido");
                string number = guia.Text.Trim();
                // The chosen reader fills this list, and it stays empty when that reader returns
                // an error.
                List<string> lines = new List<string>();
                // Left unassigned here because both carrier branches assign it, and the catch
                // returns before it is read.
                string error;
                try
                {
                    if (_dhl)
                    {
                        // DHL takes the bare XML document in a plain POST, with no SOAPAction
                        // header.
                        var response = await client.PostAsync(DhlUrl, new StringContent(DhlRequest(number), Encoding.UTF8, "text/xml"));
                        // A status code outside 2xx throws here and ends in the generic error
                        // alert below, not in the carrier's own message.
                        response.EnsureSuccessStatusCode();
                        error = ReadDhl(await response.Content.ReadAsStringAsync(), number, lines);
                    }
                    else
                    {
                        // Estafeta needs a SOAPAction header, so the request is built by hand
                        // instead of through PostAsync.
                        var request = new HttpRequestMessage(HttpMethod.Post, EstafetaUrl);
                        request.Content = new StringContent(EstafetaRequest(number), Encoding.UTF8, "text/xml");
                        request.Headers.Add("SOAPAction", "\"http://www.estafeta.com/ExecuteQuery\"");
                        var response = await client.SendAsync(request);
                        response.EnsureSuccessStatusCode();
                        error = ReadEstafeta(await response.Content.ReadAsStringAsync(), number, lines);
                    }
                }
                catch (Exception)
                {
                    UserDialogs.Instance.HideHud();
                    await UserDialogs.Instance.AlertAsync("Ocurrio un error inesperado, intentelo mas tarde.", "Error", "Ok");
                    return;
                }
                // Reached after both a found waybill and a carrier error, so the indicator is
                // hidden in each case.
                UserDialogs.Instance.HideHud();
                if (error != null)
                {
                    await UserDialogs.Instance.AlertAsync(error, "Aviso", "Ok");
                    return;
                }
                // The first line is the status, in bold; "Historial" is the history heading.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Example: for a reader's output of status, origin, destination, "Historial"
                    // and two events, index 0 is bold, "Historial" becomes the larger coloured
                    // heading, and the other four are plain. Event lines contain " - ", so none of
                    // them can equal "Historial".
                    for (int i = 0; i < lines.Count; i++)
                    {
                        results.Children.Add(lines[i] == "Historial"
                            ? new Label { Text = lines[i], FontSize = 18, TextColor = Color.FromArgb("7a2953"), FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 10, 0, 5) }
                            : new Label { Text = lines[i], FontSize = 14, TextColor = Colors.Black, FontAttributes = i == 0 ? FontAttributes.Bold : FontAttributes.None, Margin = new Thickness(0, 0, 0, 5) });
                    }
                });
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("\nFavor de capturar tu número de guía", "Aviso", "Ok");
            }
        }
        else
        {
            await UserDialogs.Instance.AlertAsync("No hay conexión", "Aviso", "Ok");
        }
    }

    /// <summary>
    /// ExecuteQuery for one waybill, with its full history, inside a SOAP 1.1 envelope.
    /// </summary>
    internal static string EstafetaRequest(string number)
    {
        // Credentials are read from a new HelperFunctions on each call.
        HelperFunctions helperFunctions = new HelperFunctions();
        // The query holds one waybill list with only the typed number. Every Include flag is the
        // text "false" except history, which is "true" and asks for every event type.
        ExecuteQuery query = new ExecuteQuery
        {
            SuscriberId = helperFunctions.ESTAFETA_SUSCRIBER_ID,
            Login = helperFunctions.ESTAFETA_LOGIN,
            Password = helperFunctions.ESTAFETA_PASSWORD,
            SearchType = new SearchType
            {
                WaybillList = new WaybillList { WaybillType = "G", Waybills = new Waybills { String = new List<string> { number } } },
                Type = "L"
            },
            SearchConfiguration = new SearchConfiguration
            {
                IncludeDimensions = "false",
                IncludeWaybillReplaceData = "false",
                IncludeReturnDocumentData = "false",
                IncludeMultipleServiceData = "false",
                IncludeInternationalData = "false",
                IncludeSignature = "false",
                IncludeCustomerInfo = "false",
                HistoryConfiguration = new HistoryConfiguration { IncludeHistory = "true", HistoryType = "ALL" },
                FilterType = new FilterType { FilterInformation = "false" }
            }
        };
        // The empty prefix writes the Estafeta namespace as the default xmlns. Serialize omits the
        // XML declaration, which could not appear inside the envelope's Body.
        return $"<soap:Envelope xmlns:soap=\"{SoapNs}\"><soap:Body>{Serialize(query, new XmlQualifiedName("", "http://www.estafeta.com/"))}</soap:Body></soap:Envelope>";
    }

    /// <summary>
    /// Reads ExecuteQueryResponse from the reply envelope's Body. Returns the carrier's error
    /// text, or null after filling lines: status, origin, destination, "Historial", history.
    /// </summary>
    internal static string ReadEstafeta(string replyXml, string number, List<string> lines)
    {
        // XDocument.Parse throws on malformed text, and a reply without a Body in SoapNs leaves
        // body null. Both end in the caller's catch.
        XElement body = XDocument.Parse(replyXml).Root.Element(XName.Get("Body", SoapNs));
        // The first element inside Body is taken as the response, so an empty Body makes First
        // throw.
        var reply = (ExecuteQueryResponse)new XmlSerializer(typeof(ExecuteQueryResponse)).Deserialize(body.Elements().First().CreateReader());

        ExecuteQueryResult result = reply.ExecuteQueryResult;
        // The tracking data sits one wrapper level down, hence the doubled TrackingData.
        TrackingData data = result?.TrackingData?.TrackingData;
        // Only the exact text "0" counts as success. With a null result the comparison is also
        // true, so the fallback "No hay información para la guía " plus the number is returned.
        // That fallback is also used when ErrorCodeDescriptionSPA is null.
        if (result?.ErrorCode != "0" || data == null)
        {
            return result?.ErrorCodeDescriptionSPA ?? "No hay información para la guía " + number;
        }

        // A null status or place still yields the label with nothing after it, so the status line
        // and the two place lines are always present.
        lines.Add("Estatus: " + data.StatusSPA);
        lines.Add("Origen: " + Place(data.PickupData?.OriginName, data.PickupData?.PickupDateTime));
        lines.Add("Destino: " + Place(data.DeliveryData?.DestinationName, data.DeliveryData?.DeliveryDateTime));
        lines.Add("Historial");
        // A missing history still adds the "Historial" heading, with no events under it.
        foreach (var item in data.History?.History ?? new List<History>())
        {
            lines.Add($"{item.EventDateTime} - {item.EventDescriptionSPA} - {item.EventPlaceName}");
        }
        return null;
    }

    /// <summary>
    /// KnownTrackingRequest for one waybill with all its check points.
    /// </summary>
    internal static string DhlRequest(string number)
    {
        // Site id and password come from a new HelperFunctions on each call.
        HelperFunctions helperFunctions = new HelperFunctions();
        DHLxml query = new DHLxml
        {
            Request = new ServicioDHL.Request
            {
                ServiceHeader = new ServiceHeader
                {
                    MessageTime = DateTimeOffset.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz"),
                    // 32 characters, within the 28 to 32 the service accepts.
                    MessageReference = Guid.NewGuid().ToString("N"),
                    SiteID = helperFunctions.DHL_SITE_ID,
                    Password = helperFunctions.DHL_PASSWORD
                }
            },
            LanguageCode = "es",
            AWBNumber = number,
            LevelOfDetails = "ALL_CHECK_POINTS"
        };
        // The root is written with the req prefix for the DHL namespace and declares xsi. No
        // envelope is added, because the caller posts this document as is.
        return Serialize(query, new XmlQualifiedName("req", "http://www.dhl.com"), new XmlQualifiedName("xsi", "http://www.w3.org/2001/XMLSchema-instance"));
    }

    /// <summary>
    /// Reads TrackingResponse. Returns the carrier's status text when it is not "success", or
    /// null after filling lines: status, origin, destination, "Historial", events.
    /// </summary>
    internal static string ReadDhl(string replyXml, string number, List<string> lines)
    {
        // The whole reply must match TrackingResponse's mapping, or the serializer throws into the
        // caller's catch.
        var reply = (TrackingResponse)new XmlSerializer(typeof(TrackingResponse)).Deserialize(new StringReader(replyXml));

        // Only the first AWBInfo is read, because the request carries a single waybill.
        AWBInfo info = reply.AWBInfo?.FirstOrDefault();
        string status = info?.Status?.ActionStatus;
        // The comparison ignores case, so "Success" also passes. A null status fails it and takes
        // the fallback message.
        if (!string.Equals(status, "success", StringComparison.OrdinalIgnoreCase))
        {
            return status ?? "No hay información para la guía " + number;
        }

        ShipmentInfo shipment = info.ShipmentInfo;
        // With no events the lists stay valid, and only the heading is added under "Historial".
        List<ShipmentEvent> events = shipment?.ShipmentEvent ?? new List<ShipmentEvent>();
        // The reply lists the events most recent first; the status is the latest one's description.
        ShipmentEvent last = events.FirstOrDefault();
        // Example: with an empty events list, last is null and the line becomes "Estatus: "
        // followed by the ActionStatus text itself.
        lines.Add("Estatus: " + (last?.ServiceEvent?.Description ?? status));
        lines.Add("Origen: " + Place(shipment?.OriginServiceArea?.Description, shipment?.ShipmentDate));
        // The destination shows the estimated delivery date, where Estafeta's reader uses the
        // actual delivery time.
        lines.Add("Destino: " + Place(shipment?.DestinationServiceArea?.Description, shipment?.EstDlvyDate));
        lines.Add("Historial");
        foreach (var item in events)
        {
            // Date and time arrive as separate fields and are joined with a space.
            lines.Add($"{item.Date} {item.Time} - {item.ServiceEvent?.Description} - {item.ServiceArea?.Description}");
        }
        return null;
    }

    /// <summary>
    /// XmlSerializer output without the XML declaration, with only the given namespace
    /// declarations on the root.
    /// </summary>
    private static string Serialize<T>(T value, params XmlQualifiedName[] namespaces)
    {
        // The writer buffers its output. Reading sb only after the using block has disposed it
        // makes sure every element has been flushed into the text.
        StringBuilder sb = new StringBuilder();
        using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            // Passing the namespaces replaces the serializer's default xsi and xsd declarations
            // with exactly the given ones. An empty array would write none.
            new XmlSerializer(typeof(T)).Serialize(writer, value, new XmlSerializerNamespaces(namespaces));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Example: Place("Origin", "") or Place("Origin", null) gives "Origin", and a date d gives
    /// "Origin (d)". A null name with a date gives " (d)".
    /// </summary>
    private static string Place(string name, string date)
    {
        return string.IsNullOrEmpty(date) ? name : $"{name} ({date})";
    }
}
