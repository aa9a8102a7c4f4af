/*
 * Reads and writes an XML palette of ejector associates, loading and saving through the ConfigBase
 * helpers. Each associate groups items under a category, and each item carries a name, type and
 * associate ID plus two flags.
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
    /// The root element is named Palette, so the file's outer tag must match it.
    /// </summary>
    [XmlRoot("Palette")]
    public class GarviVioTagEjectorConfig : NXOpen.ConfigBase
    {
        [XmlArray("Associates", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Associate", typeof(Associate), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        [OBRELINConfig(true, false)]
        public Associate[] Associates { get; set; }

        /// <summary>
        /// Creates an empty instance only to call the generic loader, which returns the populated
        /// config.
        /// </summary>
        public static GarviVioTagEjectorConfig FromFile(string filePath)
        {
            return new GarviVioTagEjectorConfig().OnFromFile<GarviVioTagEjectorConfig>(filePath);
        }

        /// <summary>
        /// A null path is passed straight to OnSave; the third argument is always false.
        /// </summary>
        public void Save(string filePath = null)
        {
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

            /// <summary>
            /// Shoulder and Mergence are booleans stored as XML attributes.
            /// </summary>
            [XmlAttribute()]
            public bool Shoulder { get; set; }

            [XmlAttribute()]
            public bool Mergence { get; set; }
        }

        /// <summary>
        /// Category is an attribute, while Items are repeated Item elements with no wrapping
        /// element.
        /// </summary>
        public class Associate
        {

            [XmlElement("Item")]
            [OBRELINConfig(true, false)]
            public Item[] Items { get; set; }
           

            [XmlAttribute()]
            [OBRELINConfig(true, false)]
            public string Category { get; set; }
        }
    }
}
