/*
 * Maps the XML of a known-tracking request and of its tracking response for XmlSerializer. The
 * request root sits in a namespace, while its child elements are written without one, and it
 * carries a fixed xsi schemaLocation. The response classes mirror the returned tree: each AWBInfo
 * holds a status and shipment details, which in turn hold repeated shipment events. ServiceHeader
 * is shared by the request and the response.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace ServicioDHL
{

    [XmlRoot("KnownTrackingRequest", Namespace = "http://www.dhl.com")]
    public class DHLxml
    {
        /// <summary>
        /// Serialized as a namespace-qualified req attribute. The prefix written comes from the
        /// XmlSerializerNamespaces passed to Serialize, or is generated if none matches.
        /// </summary>
        [XmlAttribute("req", Namespace = "http://www.dhl.com")]
        public string req;

        /// <summary>
        /// Namespace "" makes these child elements unqualified even though the root element is
        /// namespaced.
        /// </summary>
        [XmlElement("Request", Namespace = "")]
        public Request Request { get; set; }

        [XmlElement("LanguageCode", Namespace = "")]
        public string LanguageCode { get; set; }

        [XmlElement("AWBNumber", Namespace = "")]
        public string AWBNumber { get; set; }

        [XmlElement("LevelOfDetails", Namespace = "")]
        public string LevelOfDetails { get; set; }

        /// <summary>
        /// Initialized here, so every new request carries the schemaLocation attribute in the XML
        /// Schema instance namespace without further setup.
        /// </summary>
        [XmlAttribute("schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string xsiSchemaLocation = "http://www.dhl.com TrackingRequestKnown.xsd";
    }

    /// <summary>
    /// XmlRoot on this and the other nested types only applies when the type is serialized as the
    /// document root. As members, the XmlElement names on the parent decide the tag.
    /// </summary>
    [XmlRoot("Request")]
    public class Request
    {
        [XmlElement("ServiceHeader")]
        public ServiceHeader ServiceHeader { get; set; }
    }

    [XmlRoot("ServiceHeader")]
    public class ServiceHeader
    {
        /// <summary>
        /// Header values are plain strings and are written exactly as set; nothing here formats the
        /// message time.
        /// </summary>
        [XmlElement("MessageTime")]
        public string MessageTime { get; set; }

        [XmlElement("MessageReference")]
        public string MessageReference { get; set; }

        [XmlElement("SiteID")]
        public string SiteID { get; set; }

        [XmlElement("Password")]
        public string Password { get; set; }
    }


    // RESPUESTA
    [XmlRoot(ElementName = "TrackingResponse")]
    public class TrackingResponse
    {
        /// <summary>
        /// The TrackingResponse root has no namespace on XmlRoot. Only a root in no namespace, or
        /// in the default namespace given to the XmlSerializer, deserializes into it.
        /// </summary>
        [XmlElement(ElementName = "Response")]
        public Response Response { get; set; }

        /// <summary>
        /// XmlElement on a List maps repeated AWBInfo elements that sit directly under the root,
        /// with no wrapping element, one entry per element.
        /// </summary>
        [XmlElement(ElementName = "AWBInfo")]
        public List<AWBInfo> AWBInfo { get; set; }

        [XmlElement(ElementName = "LanguageCode")]
        public string LanguageCode { get; set; }
    }

    [XmlRoot("Response")]
    public class Response
    {
        /// <summary>
        /// Reuses the request's ServiceHeader shape; header elements absent from a response leave
        /// their properties null.
        /// </summary>
        [XmlElement("ServiceHeader")]
        public ServiceHeader ServiceHeader { get; set; }
    }

    [XmlRoot(ElementName = "AWBInfo")]
    public class AWBInfo
    {
        [XmlElement(ElementName = "AWBNumber")]
        public string AWBNumber { get; set; }

        /// <summary>
        /// Status maps only ActionStatus; XmlSerializer skips any other child elements of Status
        /// when deserializing.
        /// </summary>
        [XmlElement(ElementName = "Status")]
        public Status Status { get; set; }

        [XmlElement(ElementName = "ShipmentInfo")]
        public ShipmentInfo ShipmentInfo { get; set; }
    }

    [XmlRoot("Status")]
    public class Status
    {
        [XmlElement("ActionStatus")]
        public string ActionStatus { get; set; }
    }

    [XmlRoot(ElementName = "ShipmentInfo")]
    public class ShipmentInfo
    {
        [XmlElement(ElementName = "ShipperName")]
        public string ShipperName { get; set; }

        [XmlElement(ElementName = "ConsigneeName")]
        public string ConsigneeName { get; set; }

        [XmlElement(ElementName = "ShipmentDate")]
        public string ShipmentDate { get; set; }

        [XmlElement(ElementName = "DlvyNotificationFlag")]
        public string DlvyNotificationFlag { get; set; }

        [XmlElement(ElementName = "OriginServiceArea")]
        public OriginServiceArea OriginServiceArea { get; set; }

        [XmlElement(ElementName = "DestinationServiceArea")]
        public DestinationServiceArea DestinationServiceArea { get; set; }

        [XmlElement(ElementName = "ShipperAccountNumber")]
        public string ShipperAccountNumber { get; set; }

        [XmlElement(ElementName = "EstDlvyDate")]
        public string EstDlvyDate { get; set; }

        [XmlElement(ElementName = "EstDlvyDateUTC")]
        public string EstDlvyDateUTC { get; set; }

        /// <summary>
        /// Pieces, Weight and the date fields are kept as raw text; nothing here parses them into
        /// numbers or dates.
        /// </summary>
        [XmlElement(ElementName = "Pieces")]
        public string Pieces { get; set; }

        [XmlElement(ElementName = "Weight")]
        public string Weight { get; set; }

        [XmlElement(ElementName = "WeightUnit")]
        public string WeightUnit { get; set; }

        [XmlElement(ElementName = "GlobalProductCode")]
        public string GlobalProductCode { get; set; }

        [XmlElement(ElementName = "ShipmentDesc")]
        public string ShipmentDesc { get; set; }

        [XmlElement(ElementName = "Shipper")]
        public Shipper Shipper { get; set; }

        [XmlElement(ElementName = "Consignee")]
        public Consignee Consignee { get; set; }

        [XmlElement(ElementName = "ShipperReference")]
        public ShipperReference ShipperReference { get; set; }

        /// <summary>
        /// Repeated ShipmentEvent elements sit directly inside ShipmentInfo and are read in
        /// document order.
        /// </summary>
        [XmlElement(ElementName = "ShipmentEvent")]
        public List<ShipmentEvent> ShipmentEvent { get; set; }
    }

    [XmlRoot("OriginServiceArea")]
    public class OriginServiceArea
    {
        [XmlElement("ServiceAreaCode")]
        public string ServiceAreaCode { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }
    }

    [XmlRoot("DestinationServiceArea")]
    public class DestinationServiceArea
    {
        [XmlElement("ServiceAreaCode")]
        public string ServiceAreaCode { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }
    }

    [XmlRoot("Shipper")]
    public class Shipper
    {
        [XmlElement("City")]
        public string City { get; set; }

        [XmlElement("CountryCode")]
        public string CountryCode { get; set; }
    }

    [XmlRoot("Consignee")]
    public class Consignee
    {
        [XmlElement("City")]
        public string City { get; set; }


        /// <summary>
        /// DivisionCode exists only on Consignee; Shipper maps just City and CountryCode.
        /// </summary>
        [XmlElement("DivisionCode")]
        public string DivisionCode { get; set; }

        [XmlElement("CountryCode")]
        public string CountryCode { get; set; }
    }

    [XmlRoot("ShipperReference")]
    public class ShipperReference
    {
        /// <summary>
        /// Without an XmlElement attribute, the element name defaults to the property name,
        /// ReferenceID.
        /// </summary>
        public string ReferenceID { get; set; }
    }

    [XmlRoot(ElementName = "ShipmentEvent")]
    public class ShipmentEvent
    {
        [XmlElement(ElementName = "Date")]
        public string Date { get; set; }

        [XmlElement(ElementName = "Time")]
        public string Time { get; set; }

        [XmlElement(ElementName = "ServiceEvent")]
        public ServiceEvent ServiceEvent { get; set; }

        [XmlElement(ElementName = "Signatory")]
        public string Signatory { get; set; }

        [XmlElement(ElementName = "ServiceArea")]
        public ServiceArea ServiceArea { get; set; }
    }

    [XmlRoot("ServiceEvent")]
    public class ServiceEvent
    {
        /// <summary>
        /// Like ReferenceID, these map to elements named after the properties.
        /// </summary>
        public string EventCode { get; set; }

        public string Description { get; set; }
    }

    [XmlRoot("ServiceArea")]
    public class ServiceArea
    {
        /// <summary>
        /// The same defaults apply here: the elements are named ServiceAreaCode and Description.
        /// </summary>
        public string ServiceAreaCode { get; set; }

        public string Description { get; set; }
    }


}
