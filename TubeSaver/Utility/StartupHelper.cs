using System.Data.SQLite;
using System.IO;

namespace TubeSaver.Utility
{
    /// <summary>
    /// What the start prepares before any window: the program data folder with its database, and
    /// the log. The files it reads ship beside the program.
    /// </summary>
    public static class StartupHelper
    {
        private static readonly string ProgramFolder = Path.GetDirectoryName(typeof(StartupHelper).Assembly.Location);

        /// <summary>
        /// The database is opened with FailIfMissing, so it is made here from the schema file.
        /// </summary>
        public static void CreateDatabaseIfMissing()
        {
            Directory.CreateDirectory(ConstantResource.ProgramDataFolder);
            if (File.Exists(ConstantResource.DatabaseFilePath))
            {
                return;
            }

            using (var conn = new SQLiteConnection(string.Format("Data Source={0}", ConstantResource.DatabaseFilePath)))
            {
                conn.Open();
                using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(ProgramFolder, "TubeSaver.sql")), conn))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// log4net.config writes to the file named by the LogFilePath property.
        /// </summary>
        public static void InitLogger()
        {
            log4net.GlobalContext.Properties["LogFilePath"] = ConstantResource.LogFilePath;
            LogHelper.InitLogger(new Log4netLogger(), logger =>
            {
                var log4netLogger = (Log4netLogger)logger;
                log4netLogger.Configure(Path.Combine(ProgramFolder, "log4net.config"));
                log4netLogger.CreateLogger("TubeSaver");
            });
        }
    }
}
