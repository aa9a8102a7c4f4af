/*
 * XML-serializable body section of the BOM layout: Bodys holds Start, CountPerRow and Overflow
 * attributes plus repeated Item elements, whose five string attributes default to empty.
 */
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    public class Bodys
    {
        [XmlAttribute()]
        public int Start { get; set; }
        [XmlAttribute()]
        public int CountPerRow { get; set; }
        [XmlAttribute()]
        public string Overflow { get; set; } = "";
        /// <summary>
        /// Each Item element sits directly under Bodys, with no wrapping array element.
        /// </summary>
        [XmlElement("Item")]
        public Item[] BodyItems { get; set; }
    }

    public class Item
    {
        [XmlAttribute()]
        public string Name { get; set; } = "";
        [XmlAttribute()]
        public string Description { get; set; } = "";
        [XmlAttribute()]
        public string Region { get; set; } = "";
        [XmlAttribute()]
        public string Value { get; set; } = "";
        [XmlAttribute()]
        public string ReplaceFormat { get; set; } = "";
    }
}
