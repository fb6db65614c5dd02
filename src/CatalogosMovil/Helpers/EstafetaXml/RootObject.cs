/*
 * Defines the XML shape of an ExecuteQuery tracking request, with every element in the same
 * namespace. ExecuteQuery holds the subscriber id, login and password, a SearchType and a
 * SearchConfiguration. SearchType selects waybills either by a range or by a list, and
 * SearchConfiguration holds the include flags plus nested history and filter settings. Every leaf
 * value is a string, so the caller must supply each flag or number in the exact text the service
 * expects.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace CatalogosMovil.Helpers.EstafetaXml
{
    /// <summary>
    /// The initial and final waybill bounds of a range search, stored as text.
    /// </summary>
    [XmlRoot(ElementName = "waybillRange", Namespace = "http://www.estafeta.com/")]
    public class WaybillRange
    {
        [XmlElement(ElementName = "initialWaybill", Namespace = "http://www.estafeta.com/")]
        public string InitialWaybill { get; set; }
        [XmlElement(ElementName = "finalWaybill", Namespace = "http://www.estafeta.com/")]
        public string FinalWaybill { get; set; }
    }

    [XmlRoot(ElementName = "waybills", Namespace = "http://www.estafeta.com/")]
    public class Waybills
    {
        /// <summary>
        /// Because this is a List with XmlElement, each entry becomes its own repeated string
        /// element directly inside waybills. For example, two waybills produce two sibling string
        /// elements.
        /// </summary>
        [XmlElement(ElementName = "string", Namespace = "http://www.estafeta.com/")]
        public List<string> String { get; set; }
    }

    [XmlRoot(ElementName = "waybillList", Namespace = "http://www.estafeta.com/")]
    public class WaybillList
    {
        [XmlElement(ElementName = "waybillType", Namespace = "http://www.estafeta.com/")]
        public string WaybillType { get; set; }
        [XmlElement(ElementName = "waybills", Namespace = "http://www.estafeta.com/")]
        public Waybills Waybills { get; set; }
    }

    /// <summary>
    /// Holds both a range and a list; XmlSerializer omits whichever is null, so setting only one
    /// sends only that form.
    /// </summary>
    [XmlRoot(ElementName = "searchType", Namespace = "http://www.estafeta.com/")]
    public class SearchType
    {
        [XmlElement(ElementName = "waybillRange", Namespace = "http://www.estafeta.com/")]
        public WaybillRange WaybillRange { get; set; }
        [XmlElement(ElementName = "waybillList", Namespace = "http://www.estafeta.com/")]
        public WaybillList WaybillList { get; set; }
        /// <summary>
        /// The type element is written after the range and list elements, following the declaration
        /// order.
        /// </summary>
        [XmlElement(ElementName = "type", Namespace = "http://www.estafeta.com/")]
        public string Type { get; set; }
    }

    [XmlRoot(ElementName = "historyConfiguration", Namespace = "http://www.estafeta.com/")]
    public class HistoryConfiguration
    {
        [XmlElement(ElementName = "includeHistory", Namespace = "http://www.estafeta.com/")]
        public string IncludeHistory { get; set; }
        [XmlElement(ElementName = "historyType", Namespace = "http://www.estafeta.com/")]
        public string HistoryType { get; set; }
    }

    [XmlRoot(ElementName = "filterType", Namespace = "http://www.estafeta.com/")]
    public class FilterType
    {
        [XmlElement(ElementName = "filterInformation", Namespace = "http://www.estafeta.com/")]
        public string FilterInformation { get; set; }
        /// <summary>
        /// FilterTypet maps to a child element that is also named filterType, so the output nests a
        /// filterType element inside a filterType element.
        /// </summary>
        [XmlElement(ElementName = "filterType", Namespace = "http://www.estafeta.com/")]
        public string FilterTypet { get; set; }
    }

    [XmlRoot(ElementName = "searchConfiguration", Namespace = "http://www.estafeta.com/")]
    public class SearchConfiguration
    {
        /// <summary>
        /// These include flags are plain strings, so a value is written exactly as given, and a
        /// flag left null is left out of the request.
        /// </summary>
        [XmlElement(ElementName = "includeDimensions", Namespace = "http://www.estafeta.com/")]
        public string IncludeDimensions { get; set; }
        [XmlElement(ElementName = "includeWaybillReplaceData", Namespace = "http://www.estafeta.com/")]
        public string IncludeWaybillReplaceData { get; set; }
        [XmlElement(ElementName = "includeReturnDocumentData", Namespace = "http://www.estafeta.com/")]
        public string IncludeReturnDocumentData { get; set; }
        [XmlElement(ElementName = "includeMultipleServiceData", Namespace = "http://www.estafeta.com/")]
        public string IncludeMultipleServiceData { get; set; }
        [XmlElement(ElementName = "includeInternationalData", Namespace = "http://www.estafeta.com/")]
        public string IncludeInternationalData { get; set; }
        [XmlElement(ElementName = "includeSignature", Namespace = "http://www.estafeta.com/")]
        public string IncludeSignature { get; set; }
        [XmlElement(ElementName = "includeCustomerInfo", Namespace = "http://www.estafeta.com/")]
        public string IncludeCustomerInfo { get; set; }
        /// <summary>
        /// History and filter settings are nested objects and are written only when they are set.
        /// </summary>
        [XmlElement(ElementName = "historyConfiguration", Namespace = "http://www.estafeta.com/")]
        public HistoryConfiguration HistoryConfiguration { get; set; }
        [XmlElement(ElementName = "filterType", Namespace = "http://www.estafeta.com/")]
        public FilterType FilterType { get; set; }
    }

    /// <summary>
    /// The root element of the request. Serializing an instance of this class produces the whole
    /// query body.
    /// </summary>
    [XmlRoot(ElementName = "ExecuteQuery", Namespace = "http://www.estafeta.com/")]
    public class ExecuteQuery
    {
        /// <summary>
        /// The credentials are written as plain element text next to the search settings.
        /// </summary>
        [XmlElement(ElementName = "suscriberId", Namespace = "http://www.estafeta.com/")]
        public string SuscriberId { get; set; }
        [XmlElement(ElementName = "login", Namespace = "http://www.estafeta.com/")]
        public string Login { get; set; }
        [XmlElement(ElementName = "password", Namespace = "http://www.estafeta.com/")]
        public string Password { get; set; }
        [XmlElement(ElementName = "searchType", Namespace = "http://www.estafeta.com/")]
        public SearchType SearchType { get; set; }
        [XmlElement(ElementName = "searchConfiguration", Namespace = "http://www.estafeta.com/")]
        public SearchConfiguration SearchConfiguration { get; set; }
        /// <summary>
        /// Xmlns is the only member here bound to an attribute rather than an element.
        /// </summary>
        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }
}
