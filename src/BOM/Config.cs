/*
 * XML root for a BOM layout: head Items sit inside a Heads wrapper element, while Bodys and the
 * OutputExcel and Name attributes map directly.
 */
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    public class Config
    {
        [XmlArray("Heads", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), XmlArrayItem("Item", typeof(Item), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public Item[] HeadItems { get; set; }
        [XmlElement("Bodys")]
        public Bodys Body { get; set; }
        [XmlAttribute()]
        public string OutputExcel { get; set; }
        [XmlAttribute()]
        public string Name { get; set; }
    }
}
