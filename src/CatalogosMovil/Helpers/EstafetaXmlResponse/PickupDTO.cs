/*
 * Maps a tracking-service XML reply onto plain classes for XmlSerializer: pickup details, delivery
 * details, package dimensions and a list of event entries. Every element lives in the same XML
 * namespace. Every value, including weights, sizes and date-times, is held as a raw string, so
 * deserializing never fails on a number or date format and any parsing is left to whoever reads
 * these objects. HistoryR is the wrapper whose repeated child elements fill its History list.
 */
using System.Xml.Serialization;

namespace CatalogosMovil.Helpers.EstafetaXmlResponse
{
    /// <summary>
    /// XmlRoot only takes effect when this class is the top type handed to XmlSerializer; when it
    /// is nested inside another class, the element name comes from that member's own attribute
    /// instead.
    /// </summary>
    [XmlRoot( ElementName ="pickupData", Namespace = "http://www.estafeta.com/")]
    public class PickupData
    {
        [XmlElement(ElementName = "originAcronym", Namespace = "http://www.estafeta.com/")]
        public string OriginAcronym { get; set; }
        [XmlElement(ElementName = "originName", Namespace = "http://www.estafeta.com/")]
        public string OriginName { get; set; }
        [XmlElement(ElementName = "pickupDateTime", Namespace = "http://www.estafeta.com/")]
        public string PickupDateTime { get; set; }
    }

    /// <summary>
    /// Unlike PickupData, this block also carries the postal code and the receiver name; a missing
    /// element leaves its property null.
    /// </summary>
    [XmlRoot(ElementName = "deliveryData", Namespace = "http://www.estafeta.com/")]
    public class DeliveryData
    {
        [XmlElement(ElementName = "destinationAcronym", Namespace = "http://www.estafeta.com/")]
        public string DestinationAcronym { get; set; }
        [XmlElement(ElementName = "destinationName", Namespace = "http://www.estafeta.com/")]
        public string DestinationName { get; set; }
        [XmlElement(ElementName = "deliveryDateTime", Namespace = "http://www.estafeta.com/")]
        public string DeliveryDateTime { get; set; }
        [XmlElement(ElementName = "zipCode", Namespace = "http://www.estafeta.com/")]
        public string ZipCode { get; set; }
        [XmlElement(ElementName = "receiverName", Namespace = "http://www.estafeta.com/")]
        public string ReceiverName { get; set; }
    }

    /// <summary>
    /// Weight and VolumetricWeight are separate elements, and no unit is recorded anywhere, so the
    /// strings keep whatever units the reply used.
    /// </summary>
    [XmlRoot(ElementName = "dimensions", Namespace = "http://www.estafeta.com/")]
    public class Dimensions
    {
        [XmlElement(ElementName = "weight", Namespace = "http://www.estafeta.com/")]
        public string Weight { get; set; }
        [XmlElement(ElementName = "volumetricWeight", Namespace = "http://www.estafeta.com/")]
        public string VolumetricWeight { get; set; }
        [XmlElement(ElementName = "width", Namespace = "http://www.estafeta.com/")]
        public string Width { get; set; }
        [XmlElement(ElementName = "length", Namespace = "http://www.estafeta.com/")]
        public string Length { get; set; }
        [XmlElement(ElementName = "height", Namespace = "http://www.estafeta.com/")]
        public string Height { get; set; }
    }

    /// <summary>
    /// One event entry: paired SPA and ENG texts for both the event and any exception code, plus
    /// the place acronym and name.
    /// </summary>
    [XmlRoot(ElementName = "History", Namespace = "http://www.estafeta.com/")]
    public class History
    {
        [XmlElement(ElementName = "eventDateTime", Namespace = "http://www.estafeta.com/")]
        public string EventDateTime { get; set; }
        [XmlElement(ElementName = "eventId", Namespace = "http://www.estafeta.com/")]
        public string EventId { get; set; }
        [XmlElement(ElementName = "eventDescriptionSPA", Namespace = "http://www.estafeta.com/")]
        public string EventDescriptionSPA { get; set; }
        [XmlElement(ElementName = "eventDescriptionENG", Namespace = "http://www.estafeta.com/")]
        public string EventDescriptionENG { get; set; }
        [XmlElement(ElementName = "eventPlaceAcronym", Namespace = "http://www.estafeta.com/")]
        public string EventPlaceAcronym { get; set; }
        [XmlElement(ElementName = "eventPlaceName", Namespace = "http://www.estafeta.com/")]
        public string EventPlaceName { get; set; }
        [XmlElement(ElementName = "exceptionCode", Namespace = "http://www.estafeta.com/")]
        public string ExceptionCode { get; set; }
        [XmlElement(ElementName = "exceptionCodeDescriptionSPA", Namespace = "http://www.estafeta.com/")]
        public string ExceptionCodeDescriptionSPA { get; set; }
        [XmlElement(ElementName = "exceptionCodeDescriptionENG", Namespace = "http://www.estafeta.com/")]
        public string ExceptionCodeDescriptionENG { get; set; }
        [XmlElement(ElementName = "exceptionCodeDetails", Namespace = "http://www.estafeta.com/")]
        public string ExceptionCodeDetails { get; set; }
    }

    /// <summary>
    /// XML names are case-sensitive, so this root "history" and the child "History" it contains are
    /// distinct elements.
    /// </summary>
    [XmlRoot(ElementName = "history", Namespace = "http://www.estafeta.com/")]
    public class HistoryR
    {
        /// <summary>
        /// XmlElement on a list means each History child sits directly under the wrapper with no
        /// extra collection element, and document order is kept in the list.
        /// </summary>
        [XmlElement(ElementName = "History", Namespace = "http://www.estafeta.com/")]
        public List<History> History { get; set; }
    }
}
