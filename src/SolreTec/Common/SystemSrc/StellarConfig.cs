/*
 * Keeps one process-wide StellarConfigData that is read from and written to stellar.config in the
 * info folder as YAML. The single instance loads the file once when it is created and leaves the
 * data null if the file is absent. CreateData replaces the data and writes it straight back.
 */
using System.IO;
using YamlDotNet.Serialization;
using ZalmeNo.Internal;

namespace SolreTec.Common.SystemSrc
{
    public class StellarConfigData
    {
        public bool DisableLogoFlag { get; set; }
    }

    public class StellarConfig
    {
        private const string ConfigFileName = "stellar.config";

        public static StellarConfig Instance { get; } = new StellarConfig();

        public StellarConfigData StellarConfigData { get; private set; }

        /// <summary>
        /// Rebuilt on every use, so Save writes into the current Cfg.PathInfoFolder even if that
        /// folder changed after loading.
        /// </summary>
        private static string ConfigPath => Path.Combine(Cfg.PathInfoFolder, ConfigFileName);

        private StellarConfig()
        {
            if (!File.Exists(ConfigPath))
                return;
            using (var reader = File.OpenText(ConfigPath))
            {
                StellarConfigData = new Deserializer().Deserialize<StellarConfigData>(reader);
            }
        }

        public void CreateData(StellarConfigData data)
        {
            StellarConfigData = data;
            Save();
        }

        public void Save()
        {
            using (var writer = new StreamWriter(ConfigPath, false))
            {
                new Serializer().Serialize(writer, StellarConfigData);
            }
        }
    }
}
