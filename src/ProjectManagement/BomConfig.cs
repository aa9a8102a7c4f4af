/*
 * Describes the BOM tool's XML configuration so XmlSerializer can read and write it, and caches
 * one loaded copy. GarviVioConfig is the root element; it holds an ExcludeManagement section and a
 * Function section. Function nests the Bom settings (smart correction and part identification) and
 * the mold-base part list. GarviVioData exposes the configuration through a static property that
 * loads the file from the user's Config directory on first read and reuses that object afterwards.
 */
namespace OBRELIN.BOM.ProjectManagement
{
    using Bizca;
    using Bizca.Excel;
    using NPOI.SS.UserModel;
    using NPOI.SS.Util;
    using NPOI.XSSF.UserModel;
    using NXOpen.UF;
    using System;
    using System.Xml.Serialization;
    using NXOpen;
    using NXOpen.Utilities;
    using NXOpen.Positioning;
    using System.Xml.Schema;

    public class TagMoldBase
    {
        /// <summary>
        /// Serialized as an unqualified array element whose children are each named PartInfo.
        /// </summary>
        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("PartInfo", typeof(MoldBasePartInfo), Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        [OBRELINConfig(true, false)]
        public MoldBasePartInfo[] PartInfos { get; set; }
    }

    public class MoldBasePartInfo
    {
        /// <summary>
        /// Every field of a mold-base part is an XML attribute of its PartInfo element, so an
        /// attribute missing from the file leaves that property null.
        /// </summary>
        [XmlAttribute]
        public string ID { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string PartName { get; set; }
        [XmlAttribute]
        public string Specification { get; set; }
        [XmlAttribute]
        public string Comment { get; set; }
        [XmlAttribute]
        public string PartCode { get; set; }
        [XmlAttribute]
        public string Category { get; set; }
    }

    public class Bom
    {
        [XmlElement]
        [OBRELINConfig(true, false)]
        public SmartCorrection SmartCorrection { get; set; }
        [XmlElement]
        [OBRELINConfig(true, false)]
        public PartsIdentification PartsIdentification { get; set; }
    }

    public class PartsIdentification
    {
        [XmlAttribute]
        [OBRELINConfig(true, false)]
        public bool ExcludeTextFace { get; set; }
        [XmlAttribute]
        [OBRELINConfig(true, false)]
        public bool ExcludeColorFace { get; set; }
        /// <summary>
        /// When the attribute is absent, XmlSerializer keeps the initializer value, so the
        /// tolerance falls back to 0.001 and UniqueCode to true.
        /// </summary>
        [XmlAttribute]
        [OBRELINConfig(true, false)]
        public double IdentificationTol { get; set; } = 0.001;
        [XmlAttribute]
        [OBRELINConfig(true, false)]
        public bool UniqueCode { get; set; } = true;
    }

    public class SmartCorrection
    {
        [XmlAttribute]
        [OBRELINConfig(true, false)]
        public bool Use { get; set; }

        [XmlAttribute]
        [OBRELINConfig(true, false)]
        public bool CylinderAuxiliary { get; set; }

        [XmlAttribute]
        [OBRELINConfig(true, false)]
        public int FeatureAuxiliary { get; set; }

        [XmlAttribute]
        [OBRELINConfig(true, false)]
        public int DirectionAuxiliary { get; set; }

        [XmlAttribute]
        [OBRELINConfig(true, false)]
        public bool VerifyCorner { get; set; }
    }

    public class Function
    {
        [XmlElement]
        public Bom Bom { get; set; }
        [XmlElement]
        public TagMoldBase TagMoldBase { get; set; }
    }

    [XmlRoot("Palette")]
    public class GarviVioConfig : ConfigBase
    {
        [XmlElement("ExcludeManagement")]
        public ExcludeManagement Exclude { get; set; }
        [XmlElement]
        public Function Function { get; set; }

        /// <summary>
        /// Hides the base FromFile with a typed version that deserializes the file into a new
        /// GarviVioConfig; being protected, it is reached through GarviVioData.
        /// </summary>
        protected new static GarviVioConfig FromFile(string filePath)
        {
            return new GarviVioConfig().OnFromFile<GarviVioConfig>(filePath);
        }

        protected new void Save(string filePath)
        {
            OnSave(this, filePath, false);
        }
    }

    internal class GarviVioData : GarviVioConfig
    {
        /// <summary>
        /// Shared cache for the loaded configuration; the getter fills it only while it is still
        /// null.
        /// </summary>
        static GarviVioConfig _obreLinFtConfig;

        internal static GarviVioConfig OBRELINDfConfig
        {
            // The first read builds the path from the user's Config directory and
            // F3DexpressBOM.xml, loads the file and keeps the result, so later reads skip the
            // file.
            get { return _obreLinFtConfig ?? (_obreLinFtConfig = FromFile(SessionEx.AskUserPath("Config", "F3DexpressBOM.xml"))); }
            set
            {
                // Refusing null keeps the cache set once a value has been assigned.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                _obreLinFtConfig = value;
            }
        }
    }
}
