// Stand-in for the two parcel carriers' tracking services (part of stubs/Server): the app's own XML classes, filled from the data file's shipments.
using System.Text;
using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Serialization;
using CatalogosMovil.Helpers.EstafetaXml;
using CatalogosMovil.Helpers.EstafetaXmlResponse;
using ServicioDHL;
using static StandIn.Api;

namespace StandIn;

static class Carriers
{
    const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
    const string EstNs = "http://www.estafeta.com/";

    // SOAP 1.1: the Body holds ExecuteQuery; the answer's Body holds ExecuteQueryResponse (errorCode "0" found, "1" unknown).
    public static async Task Estafeta(HttpContext c, JsonObject d)
    {
        var doc = new XmlDocument();
        doc.LoadXml(await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync());
        var el = doc.GetElementsByTagName("ExecuteQuery", EstNs).OfType<XmlElement>().FirstOrDefault();
        if (el == null) { await Send(c, 400, Encoding.UTF8.GetBytes("ExecuteQuery missing")); return; }
        var q = (ExecuteQuery)new XmlSerializer(typeof(ExecuteQuery)).Deserialize(new XmlNodeReader(el))!;
        // Only the first waybill of a list, or the first of a range, is looked up. So the answer
        // holds one result, or one error, however many waybills the query names.
        string wb = (q.SearchType?.WaybillList?.Waybills?.String?.FirstOrDefault() ?? q.SearchType?.WaybillRange?.InitialWaybill ?? "").Trim();
        var s = Shipment(d, "estafeta", wb);
        var result = new ExecuteQueryResult();
        if (s == null)
        {
            result.ErrorCode = "1";
            result.ErrorCodeDescriptionSPA = $"No hay información para la guía {wb}";
            result.ErrorCodeDescriptionENG = $"No information for waybill {wb}";
        }
        else
        {
            result.ErrorCode = "0";
            result.ErrorCodeDescriptionSPA = "";
            result.ErrorCodeDescriptionENG = "";
            // Carriers list the history most recent first.
            var events = Arr(s, "events").OrderByDescending(e => Str(e, "at")).Select(e => new History
            {
                EventDateTime = Str(e, "at"), EventId = Str(e, "id"),
                EventDescriptionSPA = Str(e, "description"), EventDescriptionENG = Str(e, "descriptionENG"),
                EventPlaceAcronym = Str(e, "place"), EventPlaceName = Str(e, "placeName"),
                ExceptionCode = Str(e, "exceptionCode"), ExceptionCodeDescriptionSPA = Str(e, "exception"),
                ExceptionCodeDescriptionENG = "", ExceptionCodeDetails = "",
            }).ToList();
            result.TrackingData = new TrackingDataR
            {
                TrackingData = new TrackingData
                {
                    Waybill = Str(s, "waybill"), ShortWaybillId = Str(s, "shortId"),
                    ServiceId = Str(s, "serviceId"), ServiceDescriptionSPA = Str(s, "service"), ServiceDescriptionENG = Str(s, "serviceENG"),
                    CustomerNumber = Str(s, "customer"), PackageType = Str(s, "packageType"), AdditionalInformation = Str(s, "info"),
                    StatusSPA = Str(s, "statusSPA"), StatusENG = Str(s, "statusENG"),
                    PickupData = new PickupData
                    {
                        OriginAcronym = Str(s["origin"], "code"), OriginName = Str(s["origin"], "name"),
                        PickupDateTime = events.LastOrDefault()?.EventDateTime ?? "",
                    },
                    DeliveryData = new DeliveryData
                    {
                        DestinationAcronym = Str(s["destination"], "code"), DestinationName = Str(s["destination"], "name"),
                        ZipCode = Str(s["destination"], "zip"), ReceiverName = Str(s, "receiver"), DeliveryDateTime = Str(s, "deliveredAt"),
                    },
                    Dimensions = new Dimensions
                    {
                        Weight = Str(s, "weight"), VolumetricWeight = Str(s, "volumetricWeight"),
                        Width = Str(s, "width"), Length = Str(s, "length"), Height = Str(s, "height"),
                    },
                    History = new HistoryR { History = events },
                },
            };
        }

        var ms = new MemoryStream();
        using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
        {
            w.WriteStartDocument();
            w.WriteStartElement("soap", "Envelope", SoapNs);
            w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            w.WriteStartElement("soap", "Body", SoapNs);
            new XmlSerializer(typeof(ExecuteQueryResponse)).Serialize(w, new ExecuteQueryResponse { ExecuteQueryResult = result });
            w.WriteEndElement();
            w.WriteEndElement();
        }
        await Send(c, 200, ms.ToArray());
    }

    // XML-PI style: the body is a KnownTrackingRequest; the answer a TrackingResponse ("success", or the carrier's "No Shipments Found").
    public static async Task Dhl(HttpContext c, JsonObject d)
    {
        var req = (DHLxml)new XmlSerializer(typeof(DHLxml)).Deserialize(new StringReader(await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync()))!;
        string awb = (req.AWBNumber ?? "").Trim();
        var s = Shipment(d, "dhl", awb);
        var info = new AWBInfo { AWBNumber = awb, Status = new Status { ActionStatus = s == null ? "No Shipments Found" : "success" } };
        if (s != null)
        {
            // Shipper and consignee country codes are always "MX", the weight unit is always "K"
            // and DlvyNotificationFlag is always "N". These are fixed for every shipment rather
            // than taken from the shipment's data.
            info.ShipmentInfo = new ShipmentInfo
            {
                ShipperName = Str(s, "shipper"), ConsigneeName = Str(s, "consignee"), ShipmentDate = Str(s, "shipmentDate"),
                DlvyNotificationFlag = "N", ShipperAccountNumber = Str(s, "account"),
                OriginServiceArea = new OriginServiceArea { ServiceAreaCode = Str(s["origin"], "code"), Description = Str(s["origin"], "name") },
                DestinationServiceArea = new DestinationServiceArea { ServiceAreaCode = Str(s["destination"], "code"), Description = Str(s["destination"], "name") },
                EstDlvyDate = Str(s, "estimatedDelivery"), EstDlvyDateUTC = Str(s, "estimatedDelivery"),
                Pieces = Str(s, "pieces"), Weight = Str(s, "weight"), WeightUnit = "K",
                GlobalProductCode = Str(s, "product"), ShipmentDesc = Str(s, "description"),
                Shipper = new Shipper { City = Str(s["origin"], "city"), CountryCode = "MX" },
                Consignee = new Consignee { City = Str(s["destination"], "city"), DivisionCode = Str(s["destination"], "division"), CountryCode = "MX" },
                ShipperReference = new ShipperReference { ReferenceID = Str(s, "reference") },
                ShipmentEvent = Arr(s, "events").OrderByDescending(e => Str(e, "at")).Select(e =>
                {
                    var at = Str(e, "at").Split(' ', 2);
                    return new ShipmentEvent
                    {
                        Date = at[0], Time = at.Length > 1 ? at[1] : "",
                        ServiceEvent = new ServiceEvent { EventCode = Str(e, "code"), Description = Str(e, "description") },
                        Signatory = Str(e, "signatory"),
                        ServiceArea = new ServiceArea { ServiceAreaCode = Str(e, "place"), Description = Str(e, "placeName") },
                    };
                }).ToList(),
            };
        }
        var h = req.Request?.ServiceHeader;
        // MessageTime is the server's local clock with no offset. MessageReference and SiteID are
        // echoed from the request header, and are null when the request has no Request or
        // ServiceHeader.
        var resp = new TrackingResponse
        {
            Response = new Response { ServiceHeader = new ServiceHeader { MessageTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), MessageReference = h?.MessageReference, SiteID = h?.SiteID } },
            AWBInfo = new List<AWBInfo> { info },
            LanguageCode = string.IsNullOrEmpty(req.LanguageCode) ? "es" : req.LanguageCode,
        };
        var ms = new MemoryStream();
        using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            new XmlSerializer(typeof(TrackingResponse)).Serialize(w, resp);
        await Send(c, 200, ms.ToArray());
    }

    static JsonNode Shipment(JsonObject d, string carrier, string number) =>
        number == "" ? null : Arr(d, "shipments").FirstOrDefault(s =>
            string.Equals(Str(s, "carrier"), carrier, StringComparison.OrdinalIgnoreCase) && (Str(s, "waybill") == number || Str(s, "shortId") == number));

    static Task Send(HttpContext c, int status, byte[] body)
    {
        c.Response.StatusCode = status;
        c.Response.ContentType = "text/xml; charset=utf-8";
        return c.Response.Body.WriteAsync(body).AsTask();
    }
}
