/*
 * Writes the RTP to rtp.device_info in the info folder, replacing its content, and skips null or
 * empty values. UpdateLang uses Set, so Lang listeners are told.
 */
using System.IO;
using ZalmeNo.Internal;

namespace ZalmeNo.Utils
{
    public static class GameUtils
    {
        private const string DeviceInfoFileName = "rtp.device_info";

        public static void UpdateDeviceInfo(string rtp)
        {
            if (string.IsNullOrEmpty(rtp))
                return;
            File.WriteAllText(Path.Combine(Cfg.PathInfoFolder, DeviceInfoFileName), rtp);
        }

        public static void UpdateLang(string lang)
        {
            Settings.Model.Set("Lang", lang);
        }
    }
}
