using System.Xml.Linq;

namespace ModInstallerData
{
    /// <summary>
    /// The program's configuration: config.xml inside ModInstaller.bin.
    /// </summary>
    public static class Config
    {
        /// <summary>The section element (Categories, Wiki, LoadingTexts) of config.xml, or null.</summary>
        public static XElement GetConfig(string section)
        {
            return MainDataFile.Load("config.xml")?.Root?.Element(section);
        }
    }
}
