using System.IO;

namespace ModInstallerData
{
    public static class UpdaterHandling
    {
        /// <summary>Logs when the updater program beside the installer was last edited.</summary>
        public static void CheckLastEdited()
        {
            string updater = Path.Combine(SharedFunctions.BaseDir, "ModInstaller_up.exe");
            if (File.Exists(updater))
            {
                Logging.Write("Updater last edited: " + File.GetLastWriteTime(updater).ToString("u"));
            }
        }
    }
}
