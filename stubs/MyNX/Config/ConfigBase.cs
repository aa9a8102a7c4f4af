// Replacement of the MyNX helper library: ConfigBase, the base of the plug-in's XML configuration files.
using System.IO;
using System.Xml.Serialization;

namespace NXOpen
{
    public abstract class ConfigBase
    {
        /// <summary>Reads the XML file into a new T.</summary>
        protected T OnFromFile<T>(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>Writes the configuration as XML to the file; the callers always pass false as the flag, which this replacement does not use.</summary>
        protected void OnSave(object config, string filePath, bool flag)
        {
            using (var stream = File.Create(filePath))
                new XmlSerializer(config.GetType()).Serialize(stream, config);
        }
    }
}
