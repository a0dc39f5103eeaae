using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SelveRio
{
    /// <summary>
    /// The player's settings.xml: tie and lifestone presets, debug output and the chat window the
    /// plugin writes to.
    /// </summary>
    public class PluginSettings
    {
        public List<String> ties = new List<String>();
        public List<String> lifestones = new List<String>();
        public Boolean Debug;
        public int OutputTo;

        /// <summary>
        /// A missing file gives the defaults; an unreadable one is logged and gives them too.
        /// </summary>
        public static PluginSettings load(String settingsFile, String errorLogFile)
        {
            if (!File.Exists(settingsFile)) { return new PluginSettings(); }
            try
            {
                using (FileStream fs = File.OpenRead(settingsFile))
                {
                    return (PluginSettings)new XmlSerializer(typeof(PluginSettings)).Deserialize(fs);
                }
            }
            catch (Exception ex)
            {
                ZenviroTools.Logger.error(errorLogFile, ex);
                return new PluginSettings();
            }
        }

        public void save(String settingsFile, String errorLogFile)
        {
            try
            {
                using (FileStream fs = File.Create(settingsFile))
                {
                    new XmlSerializer(typeof(PluginSettings)).Serialize(fs, this);
                }
            }
            catch (Exception ex) { ZenviroTools.Logger.error(errorLogFile, ex); }
        }
    }
}
