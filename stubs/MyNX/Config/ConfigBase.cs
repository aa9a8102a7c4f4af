// Replacement of the MyNX helper library: ConfigBase, the base of the plug-in's XML configuration files, and
// ConfigEx, which finds the copy of a configuration file to use.
using System;
using System.IO;
using System.Xml.Serialization;

namespace NXOpen
{
    public abstract class ConfigBase
    {
        /// <summary>The file the configuration was read from or last saved to.</summary>
        private string filePath;

        /// <summary>Reads the XML file into a new T, which remembers the file for a later save.</summary>
        protected T OnFromFile<T>(string filePath) where T : ConfigBase
        {
            T config;
            using (var stream = File.OpenRead(filePath))
            {
                config = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            config.filePath = filePath;
            return config;
        }

        protected static T FromFile<T>(string filePath) where T : ConfigBase =>
            ((T)Activator.CreateInstance(typeof(T), true)).OnFromFile<T>(filePath);

        /// <summary>
        /// Writes the configuration as XML to filePath, or to the file it came from when filePath is null.
        /// The callers always pass false as the last argument; this replacement has no use for it.
        /// </summary>
        protected void OnSave(object config, string filePath = null, bool flag = false)
        {
            this.filePath = filePath ?? this.filePath;
            using (var stream = File.Create(this.filePath))
            {
                new XmlSerializer(config.GetType()).Serialize(stream, config);
            }
        }
    }

    public static class ConfigEx
    {
        /// <summary>
        /// A configuration file missing from the user folder is taken from the application's own folder (the
        /// parent of the folder holding this library) when it is there; otherwise the path stays as it is.
        /// </summary>
        public static void AppUserConfiguration(ref string filePath)
        {
            string userRoot = SessionEx.AskUserPath();
            string appRoot = Path.GetDirectoryName(Path.GetDirectoryName(typeof(ConfigEx).Assembly.Location));
            if (File.Exists(filePath) || !filePath.StartsWith(userRoot, StringComparison.OrdinalIgnoreCase)) return;
            string appFile = appRoot + filePath.Substring(userRoot.Length);
            if (File.Exists(appFile)) filePath = appFile;
        }
    }
}
