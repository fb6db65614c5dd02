/*
 * Defines the XML shape used to read an ExecuteQuery response. The path runs ExecuteQueryResponse,
 * then ExecuteQueryResult with its error code and Spanish and English descriptions, then a
 * trackingData wrapper that holds one TrackingData. TrackingData carries the waybill identifiers,
 * the service and status in both languages, and the nested pickup, delivery, dimensions and
 * history objects.
 */
using System.Xml;
using System.Xml.Serialization;

namespace CatalogosMovil.Helpers.EstafetaXmlResponse
{
    /// <summary>
    /// The inner element is named TrackingData with a capital T, while its wrapper below is
    /// trackingData in lower case; XML names are case-sensitive, so these two mappings must stay
    /// separate.
    /// </summary>
    [XmlRoot(ElementName = "TrackingData", Namespace = "http://www.estafeta.com/")]
    public class TrackingData
    {
        [XmlElement(ElementName = "waybill", Namespace = "http://www.estafeta.com/")]
        public string? Waybill { get; set; }
        [XmlElement(ElementName = "shortWaybillId", Namespace = "http://www.estafeta.com/")]
        public string? ShortWaybillId { get; set; }
        [XmlElement(ElementName = "serviceId", Namespace = "http://www.estafeta.com/")]
        public string? ServiceId { get; set; }
        [XmlElement(ElementName = "serviceDescriptionSPA", Namespace = "http://www.estafeta.com/")]
        public string? ServiceDescriptionSPA { get; set; }
        [XmlElement(ElementName = "serviceDescriptionENG", Namespace = "http://www.estafeta.com/")]
        public string? ServiceDescriptionENG { get; set; }
        [XmlElement(ElementName = "customerNumber", Namespace = "http://www.estafeta.com/")]
        public string? CustomerNumber { get; set; }
        [XmlElement(ElementName = "packageType", Namespace = "http://www.estafeta.com/")]
        public string? PackageType { get; set; }
        [XmlElement(ElementName = "additionalInformation", Namespace = "http://www.estafeta.com/")]
        public string? AdditionalInformation { get; set; }
        [XmlElement(ElementName = "statusSPA", Namespace = "http://www.estafeta.com/")]
        public string? StatusSPA { get; set; }
        [XmlElement(ElementName = "statusENG", Namespace = "http://www.estafeta.com/")]
        public string? StatusENG { get; set; }
        [XmlElement(ElementName = "pickupData", Namespace = "http://www.estafeta.com/")]
        public PickupData PickupData { get; set; }
        [XmlElement(ElementName = "deliveryData", Namespace = "http://www.estafeta.com/")]
        public DeliveryData DeliveryData { get; set; }
        [XmlElement(ElementName = "dimensions", Namespace = "http://www.estafeta.com/")]
        public Dimensions Dimensions { get; set; }
        [XmlElement(ElementName = "history", Namespace = "http://www.estafeta.com/")]
        public HistoryR History { get; set; }
    }

    /// <summary>
    /// The wrapper has a single TrackingData property, so a caller reaches the record through
    /// ExecuteQueryResult.TrackingData.TrackingData, and any link in that chain can be null.
    /// </summary>
    [XmlRoot(ElementName = "trackingData", Namespace = "http://www.estafeta.com/")]
    public class TrackingDataR
    {
        [XmlElement(ElementName = "TrackingData", Namespace = "http://www.estafeta.com/")]
        public TrackingData TrackingData { get; set; }
    }

    [XmlRoot(ElementName = "ExecuteQueryResult", Namespace = "http://www.estafeta.com/")]
    public class ExecuteQueryResult
    {
        /// <summary>
        /// The error code is read as text, so comparisons with it are string comparisons.
        /// </summary>
        [XmlElement(ElementName = "errorCode", Namespace = "http://www.estafeta.com/")]
        public string? ErrorCode { get; set; }
        [XmlElement(ElementName = "errorCodeDescriptionSPA", Namespace = "http://www.estafeta.com/")]
        public string? ErrorCodeDescriptionSPA { get; set; }
        [XmlElement(ElementName = "errorCodeDescriptionENG", Namespace = "http://www.estafeta.com/")]
        public string? ErrorCodeDescriptionENG { get; set; }
        [XmlElement(ElementName = "trackingData", Namespace = "http://www.estafeta.com/")]
        public TrackingDataR TrackingData { get; set; }
    }

    /// <summary>
    /// This is the outermost element that the deserializer expects.
    /// </summary>
    [XmlRoot(ElementName = "ExecuteQueryResponse", Namespace = "http://www.estafeta.com/")]
    public class ExecuteQueryResponse
    {
        [XmlElement(ElementName = "ExecuteQueryResult", Namespace = "http://www.estafeta.com/")]
        public ExecuteQueryResult ExecuteQueryResult { get; set; }
        /// <summary>
        /// Xmlns is a public field with a default value rather than a property; XmlSerializer
        /// handles public fields in the same way.
        /// </summary>
        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns = "http://www.estafeta.com/";
    }
}
