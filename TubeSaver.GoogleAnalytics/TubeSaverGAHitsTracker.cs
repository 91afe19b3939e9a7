/*
 * Sends analytics hits for app lifecycle, settings changes, downloads and crashes through one
 * shared tracker object. Initialize must run first. It loads or creates a per-user client ID in
 * the registry, builds the general, user, app and system groups once, and creates the HitsTracker
 * with a custom User-Agent header. Each Send method then builds a new payload and passes it to
 * HitsTracker.SendHit with the GET method. Event payloads reuse the groups stored in
 * _eventTrackingData, while exception hits rebuild every group. Registry and screen-query failures
 * are swallowed and yield empty strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using FendeVia.GoogleAnalytics.Core;
using FendeVia.GoogleAnalytics.Core.Parameters;

namespace TubeSaver.GoogleAnalytics
{
    /// <summary>
    /// The valid categories for event tracking.
    /// </summary>
    public enum EventCategory : byte
    {
        /// <summary>
        /// Install, upgrade... events
        /// </summary>
        Lifecycle,

        /// <summary>
        /// Download event
        /// </summary>
        Download,

        /// <summary>
        /// Download failed event
        /// </summary>
        DownloadFailed,

        /// <summary>
        /// Settings change
        /// </summary>
        Settings
    }

    /// <summary>
    /// The private constructor leaves every field unset, so Initialize must be called before any
    /// Send method; until then _hitsTracker and _eventTrackingData are null.
    /// </summary>
    public sealed class TubeSaverGAHitsTracker
    {
        private static readonly TubeSaverGAHitsTracker _gaHitTracker = new TubeSaverGAHitsTracker();
        /// <summary>
        /// Set only by Initialize; every Send method awaits SendHit on it.
        /// </summary>
        private HitsTracker _hitsTracker;
        /// <summary>
        /// Headers handed to the HitsTracker; each Initialize call replaces the list with a new
        /// one.
        /// </summary>
        private List<KeyValuePair<string, string>> _httpHeaders;

        /// <summary>
        /// Holds the groups every event shares; each event send builds its own payload from them, so
        /// concurrent sends keep their own category, action and label.
        /// </summary>
        private TubeSaverEventTrackingData _eventTrackingData;

        public static TubeSaverGAHitsTracker Instance => _gaHitTracker;

        /// <summary>
        /// Read from or saved to the TubeSaver key under HKEY_CURRENT_USER by
        /// GenerateRandomClientID, so it stays the same across runs until CleanLocalSavedClientID
        /// removes the stored value.
        /// </summary>
        public string ClientID { get; private set; }

        public string TrackingID { get; private set; }

        /// <summary>
        /// Sent as the application version with every hit; upgrade events carry the previous
        /// version as their label instead.
        /// </summary>
        public string CurrentVersion { get; private set; }

        private TubeSaverGAHitsTracker()
        {
        }

        public async Task<SendingHitResult> SendInstallHitAsync()
        {
            // The category text comes from the enum name, here "Lifecycle"; no label, value or
            // dimensions are set.
            var eventTrack = GenerateEventTackingData(EventCategory.Lifecycle, "Install");
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendUninstallHitAsync()
        {
            var eventTrack = GenerateEventTackingData(EventCategory.Lifecycle, "Uninstall");
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendUpgradeHitAsync(string upgradeFromVersion)
        {
            // The previous version becomes the label, e.g. upgrading from "1.2" sends Lifecycle /
            // Upgrade / 1.2.
            var eventTrack = GenerateEventTackingData(EventCategory.Lifecycle, "Upgrade", upgradeFromVersion);
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendStartWithAutoBootHitAsync()
        {
            // Start and Exit events each share one action and differ only by label, so automatic
            // and manual cases can be told apart.
            var eventTrack = GenerateEventTackingData(EventCategory.Lifecycle, "Start", "Automatic start at boot");
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendStartWithManualHitAsync()
        {
            var eventTrack = GenerateEventTackingData(EventCategory.Lifecycle, "Start", "Manual");
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendExitWithClosingComputerHitAsync()
        {
            var eventTrack = GenerateEventTackingData(EventCategory.Lifecycle, "Exit", "Exit at shutdown");
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendExitWithManualHitAsync()
        {
            var eventTrack = GenerateEventTackingData(EventCategory.Lifecycle, "Exit", "Manual");
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendChangeStartWithWindowsAsync(bool isStartWithWindows)
        {
            // The flag becomes the label text "True" or "False"; the other boolean settings below
            // follow the same pattern.
            var eventTrack = GenerateEventTackingData(EventCategory.Settings, "Start With Windows", isStartWithWindows ? "True" : "False");
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendMinimizeToSystemtrayAsync(bool isMinimizeToSystemtray)
        {
            var eventTrack = GenerateEventTackingData(EventCategory.Settings, "Minimize To Systemtray", isMinimizeToSystemtray ? "True" : "False");
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendMonitorClipboardAsync(bool isMonitorClipboard)
        {
            var eventTrack = GenerateEventTackingData(EventCategory.Settings, "Is Monitor Clipboard", isMonitorClipboard ? "True" : "False");
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendAutoStartUnfinishedTasksAsync(bool isAutoStartUnfinishedTasks)
        {
            var eventTrack = GenerateEventTackingData(EventCategory.Settings, "Is Auto Start Unfinished Tasks", isAutoStartUnfinishedTasks ? "True" : "False");
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendChangeParallelDownloadCountAsync(int parallelDownloadCount)
        {
            // The count is sent as label text, e.g. 4 becomes "4", not as the numeric event value.
            var eventTrack = GenerateEventTackingData(EventCategory.Settings, "Parallel Download Count", parallelDownloadCount.ToString());
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        /// <summary>
        /// The description must not be null, since its Length is read before anything else.
        /// </summary>
        public async Task<SendingHitResult> SendExceptionHitAsync(string description, BooleanFlag isFatal = BooleanFlag.True)
        {
            // Cut to the first 150 characters, e.g. a 200-character message keeps characters 0 to
            // 149.
            if (description.Length > 150)
            {
                description = description.Substring(0, 150);
            }

            // Unlike event hits, this builds every parameter group anew, including a new screen
            // query.
            var exceptionTrack = GenerateExceptionTackingData(description, isFatal);
            return await _hitsTracker.SendHit(SendMethod.Get, exceptionTrack);
        }

        public async Task<SendingHitResult> SendExceptionEventHitAsync(string description, string category = "Crash", string action = "TubeSaver")
        {
            // Category and action default to "Crash" and "TubeSaver".
            var eventTrackingParameters = new EventTrackingParameters(category, action);

            // The label is cut at 500 characters, a longer limit than the 150 used for exception
            // descriptions.
            if (description.Length > 500)
            {
                description = description.Substring(0, 500);
            }

            eventTrackingParameters.Label = description;

            // Builds its own payload from the shared groups, without custom dimensions.
            var eventTrack = NewEventTrackingData();
            eventTrack.EventTrackingParameters = eventTrackingParameters;

            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendDownloadHitAsync(string websiteName)
        {
            // The website name is the action, so each site appears as its own action under
            // Download.
            var eventTrack = GenerateEventTackingData(EventCategory.Download, websiteName);
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public async Task<SendingHitResult> SendDownloadFailedHitAsync(string websiteName, string url)
        {
            // The URL becomes the label.
            var eventTrack = GenerateEventTackingData(EventCategory.DownloadFailed, websiteName, url);
            return await _hitsTracker.SendHit(SendMethod.Get, eventTrack);
        }

        public void Initialize(string currentVersion)
        {
            // A null or an empty version both raise ArgumentNullException.
            if (string.IsNullOrEmpty(currentVersion))
            {
                throw new ArgumentNullException(nameof(currentVersion));
            }

            CurrentVersion = currentVersion;

            // ClientID and TrackingID are set before InitBaseParameters because it puts both into
            // the shared groups.
            GenerateRandomClientID();
            TrackingID = "UA-XXXXXXXXX-X";

            InitBaseParameters();
            // Calling Initialize again rebuilds the groups, headers and HitsTracker and drops the
            // earlier ones.
            _httpHeaders = new List<KeyValuePair<string, string>>();

            //the format as follow:
            //TubeSaver PC/1.0 (Win32NT; 6.2.9200.0; Windows 8)
            _httpHeaders.Add(new KeyValuePair<string, string>("User-Agent",
                string.Format("TubeSaver PC/1.0 ({0}; {1}; {2})",
                    Environment.OSVersion.Platform.ToString(), Environment.OSVersion.Version.ToString(),
                    Environment.OSVersion.VersionString)));

            _hitsTracker = new HitsTracker();
            // Every hit this tracker sends carries the User-Agent header built above.
            _hitsTracker.HttpHeaders = _httpHeaders;
        }

        public void CleanLocalSavedClientID()
        {
            // Only the stored value is removed; the ClientID in memory is unchanged until
            // Initialize runs again, which then generates a new ID.
            DeleteRegistryValue("ClientID");
        }

        private void GenerateRandomClientID()
        {
            var clientIdKeyName = "ClientID";
            // Empty when the key or value is missing or the registry read fails.
            ClientID = ReadRegistryValue(clientIdKeyName);

            if (string.IsNullOrEmpty(ClientID))
            {
                // A new GUID string; if the write fails silently, the next run generates yet
                // another ID.
                ClientID = Guid.NewGuid().ToString();
                WriteRegistryValue(clientIdKeyName, ClientID);
            }
        }

        /// <summary>
        /// Returns the value's text, or an empty string for a missing key, a missing value or any
        /// exception.
        /// </summary>
        private static string ReadRegistryValue(string keyName)
        {
            try
            {
                using (var currentUser = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser,
                   Microsoft.Win32.RegistryView.Default))
                {
                    using (var key = currentUser.OpenSubKey(@"SOFTWARE\TubeSaver", true))
                    {
                        if (key == null)
                        {
                            return string.Empty;
                        }

                        if (key.GetValue(keyName) == null)
                        {
                            return string.Empty;
                        }

                        var obj = key.GetValue(keyName);
                        return obj == null ? string.Empty : obj.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        private static void WriteRegistryValue(string keyName, object value)
        {
            try
            {
                using (var currentUser = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser,
                   Microsoft.Win32.RegistryView.Default))
                {
                    // Creates the subkey when it is absent, so the first write for a user can
                    // succeed.
                    var key = currentUser.OpenSubKey(@"SOFTWARE\TubeSaver", true);
                    if (key == null)
                    {
                        key = currentUser.CreateSubKey(@"SOFTWARE\TubeSaver");
                    }

                    // Disposes whichever key was opened or created.
                    using (key)
                    {
                        key.SetValue(keyName, value);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void DeleteRegistryValue(string keyName)
        {
            try
            {
                using (var currentUser = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser,
                   Microsoft.Win32.RegistryView.Default))
                {
                    using (var key = currentUser.OpenSubKey(@"SOFTWARE\TubeSaver", true))
                    {
                        if (key != null)
                        {
                            // DeleteValue throws when the value does not exist, and the catch
                            // below turns that into a no-op.
                            key.DeleteValue(keyName);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs once per Initialize; NewEventTrackingData passes these same group objects to every
        /// event payload.
        /// </summary>
        private void InitBaseParameters()
        {
            var generalParameters = new GeneralParameters(TrackingID);

            var userParameters = new UserParameters(ClientID);

            var appTrackingParameters = new AppTrackingParameters()
            {
                ApplicationName = "TubeSaver PC",
                ApplicationVersion = CurrentVersion
            };

            var systemInfoParameters = new SystemInfoParameters();
            // Uses the installed OS UI culture name, e.g. "en-US", not the current thread's
            // culture.
            systemInfoParameters.UserLanguage = CultureInfo.InstalledUICulture.Name;
            systemInfoParameters.ScreenResolution = GetNativeScreenResolution();

            // Only the groups held here are used; this object is itself never sent as a hit.
            _eventTrackingData = new TubeSaverEventTrackingData(generalParameters, userParameters,
                appTrackingParameters, systemInfoParameters);
        }

        private string GetNativeScreenResolution()
        {
            try
            {
                // Device context for the whole screen, used only to query its resolution.
                var hdc = Win32API.GetDC(IntPtr.Zero);
                // GetDeviceCaps indices for the desktop's full pixel height and width.
                const int DESKTOPVERTRES = 117;
                const int DESKTOPHORZRES = 118;

                var horizonalRes = Win32API.GetDeviceCaps(hdc, DESKTOPHORZRES);
                var verticalRes = Win32API.GetDeviceCaps(hdc, DESKTOPVERTRES);

                // Released once both values have been read.
                Win32API.ReleaseDC(IntPtr.Zero, hdc);

                // E.g. 1920 and 1080 give "1920x1080"; any exception, such as a missing native
                // DLL, yields an empty string instead.
                return string.Format("{0}x{1}", horizonalRes.ToString(), verticalRes.ToString());
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Sets event fields and custom dimensions on a new payload built from the shared groups, so
        /// earlier returned values stay as they were.
        /// </summary>
        private TubeSaverEventTrackingData GenerateEventTackingData(EventCategory category, string action, string label = null, long? value = null, IDictionary<byte, string> dimensionData = null)
        {
            // The category text is the enum member name, e.g. EventCategory.DownloadFailed gives
            // "DownloadFailed".
            var eventTrackingParameters = new EventTrackingParameters(category.ToString(), action);
            eventTrackingParameters.Label = label;
            // No Send method in this class passes a value or dimensionData, so both stay null for
            // every hit built here.
            eventTrackingParameters.Value = value;

            var eventTrackingData = NewEventTrackingData();
            eventTrackingData.EventTrackingParameters = eventTrackingParameters;

            // Without dimensions the new payload keeps none, so the hit has no dimension fields.
            if (dimensionData != null)
                eventTrackingData.CustomDimensionParameters = new CustomDimensionParameters(dimensionData);

            return eventTrackingData;
        }

        /// <summary>
        /// A new event payload that shares the general, user, app and system groups.
        /// </summary>
        private TubeSaverEventTrackingData NewEventTrackingData()
        {
            // Depends on InitBaseParameters having run; the event and custom dimension groups
            // start empty for the caller to fill.
            return new TubeSaverEventTrackingData(_eventTrackingData.GeneralParameters, _eventTrackingData.UserParameters,
                _eventTrackingData.AppTrackingParameters, _eventTrackingData.SystemInfoParameters);
        }

        private TubeSaverExceptionTrackingData GenerateExceptionTackingData(string description, BooleanFlag isFatal)
        {
            // Rebuilds the same groups as InitBaseParameters, so exception hits use the current
            // ClientID and CurrentVersion.
            var generalParameters = new GeneralParameters(TrackingID);

            var userParameters = new UserParameters(ClientID);

            var appTrackingParameters = new AppTrackingParameters()
            {
                ApplicationName = "TubeSaver PC",
                ApplicationVersion = CurrentVersion
            };

            var systemInfoParameters = new SystemInfoParameters();
            systemInfoParameters.UserLanguage = CultureInfo.InstalledUICulture.Name;
            systemInfoParameters.ScreenResolution = GetNativeScreenResolution();

            // The nested initializer overwrites the constructor's "Crash" and fatal defaults with
            // the caller's description and flag.
            return new TubeSaverExceptionTrackingData(generalParameters, userParameters, appTrackingParameters,
                systemInfoParameters)
            {
                ExceptionsParameters =
            {
                Description = description,
                IsFatal = isFatal
            }
            };
        }
    }
}
