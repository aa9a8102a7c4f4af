/*
 * Reads and writes an XML palette of screw associates through the ConfigBase load and save
 * helpers. Each associate holds a category and items with a name, type and associate ID; unlike
 * the ejector config, it has no Shoulder or Mergence flags.
 */
using NXOpen;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace OBRELIN.BOM.ScrewEjectorPin
{
    /// <summary>
    /// The root element is Palette, the same as in the ejector config.
    /// </summary>
    [XmlRoot("Palette")]
    public class GarviVioTagScrewConfig : NXOpen.ConfigBase
    {

        [XmlArray("Associates", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Associate", typeof(Associate), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        [OBRELINConfig(true, false)]
        public Associate[] Associates { get; set; }

        /// <summary>
        /// Builds a blank instance only so that the generic loader can return a filled one.
        /// </summary>
        public static GarviVioTagScrewConfig FromFile(string filePath)
        {
            return new GarviVioTagScrewConfig().OnFromFile<GarviVioTagScrewConfig>(filePath);
        }

        public void Save(string filePath = null)
        {
            // A null path is forwarded unchanged; the overwrite-style flag is always false.
            this.OnSave(this, filePath, false);
        }

        public class Item
        {

            [XmlAttribute()]
            public string Name { get; set; }

            [XmlAttribute()]
            public string Type { get; set; }

            [XmlAttribute()]
            public string AssociateID { get; set; }
        }

        public class Associate
        {
            /// <summary>
            /// Repeated Item elements appear directly under Associate, without a wrapper.
            /// </summary>
            [XmlElement("Item")]
            public Item[] Items { get; set; }

            [XmlAttribute()]
            public string Category { get; set; }
        }
    }

}
