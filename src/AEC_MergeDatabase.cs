/*
 * Defines the classes that XmlSerializer maps onto two XML pay item databases. The first is a
 * category tree in which categories hold nested categories and pay items, and each pay item
 * carries attributes plus a list of Adhoc name/value entries. The second is the AEC merge
 * database, a flat list of pay items, each with an ID and units. The main user form reads that
 * second file into Program.aecdb.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PavementMarkingTool.AECObjects;

namespace PavementMarkingTool
{
    public class Adhoc
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string sType { get; set; }

        public string Locked { get; set; }

        public string Value { get; set; }

    }

    public class Adhocs
    {
        /// <summary>
        /// XmlElement on a list makes each Adhoc a direct repeated child element with no wrapper.
        /// An empty or missing set simply yields no elements.
        /// </summary>
        [XmlElement("Adhoc")]
        public List<Adhoc> adhoc { get; set; }
    }

    public class Attributes
    {

        public string Id { get; set; }

        public string Description { get; set; }

        public string Layer { get; set; }

        public string ComputeMethod { get; set; }

        public string ComputeMethodType { get; set; }

        public string Design { get; set; }

        /// <summary>
        /// Unlike Adhocs.adhoc, XmlArray/XmlArrayItem expects the entries inside one &lt;Adhocs&gt;
        /// container element, each as &lt;Adhoc&gt;.
        /// </summary>
        [XmlArray("Adhocs"), XmlArrayItem("Adhoc")]
        public Adhoc[] adhoc { get; set; }

        public string QuantityFactor { get; set; }

    }

    public class Category
    {
        [XmlAttribute()]
        public string Title { get; set; }

        [XmlAttribute()]
        public string Icon { get; set; }

        [XmlAttribute()]
        public string Description { get; set; }

        /// <summary>
        /// Categories nest recursively: child Category and PayItem elements sit directly under
        /// their parent Category element, with no wrapper.
        /// </summary>
        [XmlElement("Category")]
        public List<Category> Categories { get; set; }

        [XmlElement("PayItem")]
        public List<PayItem> PayItems { get; set; }

    }

    /// <summary>
    /// A pay item of the pay item database.
    /// </summary>
    public class PayItem
    {
        [XmlElement("Attributes")]
        public Attributes attributes { get; set; }
    }

    /// <summary>
    /// Root of the pay item database.
    /// </summary>
    [XmlRoot("PayitemDatabase")]
    public class PayitemDatabase
    {
        [XmlElement("Category")]
        public List<Category> Categories { get; set; }
    }

}

namespace PavementMarkingTool.AECObjects
{
    /// <summary>
    /// Root of the AEC merge database: the pay items with their units of measure.
    /// </summary>
    [XmlRoot("AECMergeDatabase")]
    public class AECMergeDatabase
    {
        /// <summary>
        /// Items are read from &lt;payItem&gt; elements inside a single &lt;payItems&gt; container.
        /// </summary>
        [XmlArray("payItems"), XmlArrayItem("payItem")]
        public List<AECPayItem> payItems { get; set; }
    }

    public class AECPayItem
    {
        public PayItemID payItemID { get; set; }

        public UnitOfMeasure unitOfMeasure { get; set; }
    }

    public class PayItemID
    {
        /// <summary>
        /// Read from an attribute, so the element looks like &lt;payItemID ID="..."/&gt; rather
        /// than having a child ID element.
        /// </summary>
        [XmlAttribute()]
        public string ID { get; set; }
    }

    public class UnitOfMeasure
    {
        /// <summary>
        /// Also taken from an attribute of the unitOfMeasure element, not from its text.
        /// </summary>
        [XmlAttribute()]
        public string units { get; set; }
    }
}
