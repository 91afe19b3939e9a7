using System;
using System.Configuration;

namespace TubeSaver.Properties
{
    /// <summary>
    /// The user settings kept between runs.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings _default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _default; }
        }

        /// <summary>
        /// No automatic upgrade check runs before this time.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2000-01-01T00:00:00")]
        public DateTime CheckUpdateTime
        {
            get { return (DateTime)this["CheckUpdateTime"]; }
            set { this["CheckUpdateTime"] = value; }
        }
    }
}
