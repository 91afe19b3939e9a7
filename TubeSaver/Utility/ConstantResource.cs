/*
 * Holds fixed paths and values used across the program: a data folder under the machine-wide
 * application data folder for the database and log, a default save folder under the user's Videos
 * folder, the updater's path, a download try count and the upgrade-check address.
 */
using System;
using System.IO;

namespace TubeSaver.Utility
{
    public sealed class ConstantResource
    {
        public static readonly string ProgramDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tube Saver");
        /// <summary>
        /// Built from the same root and folder name as ProgramDataFolder, so it lies inside that
        /// folder.
        /// </summary>
        public static readonly string DatabaseFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tube Saver\TubeSaver.db");
        public static readonly string LogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tube Saver\TubeSaverLog.txt");
        public static readonly string DefaultVideoSavePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "Tube Saver");        
        /// <summary>
        /// The updater lies beside the program, whatever the working directory.
        /// </summary>
        public static readonly string UpdateManagerPath = Path.Combine(Path.GetDirectoryName(typeof(ConstantResource).Assembly.Location), "TubeSaverUpdater.exe");
        public static readonly int MaxTryDownloadCount = 3;

        public static readonly string CheckUpgradeAddress = "https://api.tools.example/version/v1.0/windows/00000000-0000-0000-0000-000000000000";
    }
}
