/*
 * Keeps the simulator's application-wide preferences in memory and saves them as an XML file in a
 * per-user folder. Every public property reads and writes one ApplicationSettings_v1_8_0 object
 * held in _parameters. Load replaces that object and Save writes it out, so nothing reaches the
 * disk until Save is called. Load accepts files in any of four nested layouts and upgrades older
 * ones step by step through a chain of explicit conversion operators. The constructor also
 * subscribes to the SystemEvents.Events hub. While the telemetry choice is undecided it offers a
 * banner, and the user's answer is stored in TelemetryEnabled and published as a
 * TelemetryChangedEvent.
 */
using System.IO;
using System.Xml.Serialization;
using System.Globalization;
using System.Collections.Generic;
using System;
using BRASATEC.Data;
using BRASATEC;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Application;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.NotificationBanners;
using System.Diagnostics.CodeAnalysis;
using BRASATEC.Desktop.Application.Telemetry;
using System.Diagnostics;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    //this class stores settings shared by the entire application
    public class ApplicationSettings : ISimulatorApplicationSettings
    {
        /// <summary>
        /// Full path of the settings file, fixed at construction. Load and Save both use it, so one
        /// instance always reads and writes the same file.
        /// </summary>
        private readonly string _settingsfile;
        /// <summary>
        /// Starts as a default ApplicationSettings_v1_8_0 so the properties work before Load runs.
        /// When Load replaces this object, references taken earlier from WindowStateManager,
        /// AdditionalSettings or PermissionsProfiles still point to the old one.
        /// </summary>
        private ApplicationSettings_v1_8_0 _parameters = new ApplicationSettings_v1_8_0();

        /// <summary>
        /// A null or empty appDataPath selects the default folder; any other value becomes the
        /// folder for both Load and Save. Each instance constructed adds its own two event
        /// subscriptions.
        /// </summary>
        public ApplicationSettings(string appDataPath = null)
        {
            if (string.IsNullOrEmpty(appDataPath))
            {
                // Default folder is a vendor and product subfolder of the user's roaming
                // application data folder, joined with a backslash rather than Path.Combine.
                appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Example Vendor, Inc\\Example Vendor Choice Simulator";
            }

            // Only the folder varies; the file name is fixed. Example: appDataPath "C:\Temp" gives
            // "C:\Temp\SimulatorSettings.xml".
            _settingsfile = Path.Combine(appDataPath, "SimulatorSettings.xml");

            // The telemetry banner is published only while the choice is Undefined in memory. Once
            // TelemetryEnabled is Yes or No, for example after Load of a file holding a choice,
            // later requests offer nothing.
            SystemEvents.Events.GetEvent<RequestNotificationBannersEvent>().Subscribe(() =>
            {
                if (TelemetryEnabled == AllowTelemetryOption.Undefined)
                {
                    // The handler below matches on the ID "TelemetryInfo" and on these option
                    // texts, so changing either here needs the same change there.
                    NotificationBannerInfo x = new NotificationBannerInfo()
                    {
                        ID = "TelemetryInfo",
                        MainMessage = "Help Example Vendor improve our products by sharing usage data.",
                        AdditionalInfo = "We will not collect project information or data.",
                        Type = NotificationBannerType.Banner,
                        ShowMoreInfo = true,
                        MoreInfoTooltip = "Click here to view more information online",
                        Options = new NotificationBannerAction[] { new NotificationBannerAction() { IsCallToAction = true, Text = "Share" }, new NotificationBannerAction() { IsCallToAction = false, Text = "Don't Share" } }
                    };

                    SystemEvents.Events.GetEvent<PublishNotificationBannerEvent>().Publish(x);
                }
            });
            // Receives actions from every banner but acts only on ID "TelemetryInfo". It changes
            // only the in-memory value, so the choice lasts past a restart only if Save is called
            // later.
            SystemEvents.Events.GetEvent<NotificationBannerActionEvent>().Subscribe(new Action<NotificationBannerActionParameters>((NotificationBannerActionParameters parameters) =>
            {
                if (parameters.ID == "TelemetryInfo")
                {
                    // "Share" must match exactly, while the other two actions are matched by
                    // prefix with StartsWith.
                    if (parameters.Action == "Share")
                    {
                        this.TelemetryEnabled = AllowTelemetryOption.Yes;
                        // The value is stored before the event is published, so a listener that
                        // reads TelemetryEnabled from this instance already sees the new choice.
                        SystemEvents.Events.GetEvent<TelemetryChangedEvent>().Publish(this.TelemetryEnabled);
                    }
                    else if (parameters.Action.StartsWith("Don't Share"))
                    {
                        this.TelemetryEnabled = AllowTelemetryOption.No;
                        SystemEvents.Events.GetEvent<TelemetryChangedEvent>().Publish(this.TelemetryEnabled);
                    }
                    else if (parameters.Action.StartsWith("Constant@MoreInfo"))
                    {
                        // The more-info action only opens a web page through Process.Start and
                        // changes no setting.
                        Process.Start("https://vendor.example/usagedata");
                    }
                }
            }));
        }

        /// <summary>
        /// CultureInfo is not written to XML directly; it travels through CurrentCultureName on the
        /// stored object, so setting it here changes the culture name that Save writes.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return this._parameters.CurrentCulture; }
            set { this._parameters.CurrentCulture = value; }
        }

        /// <summary>
        /// Passed straight through to _parameters, like the other simple properties below.
        /// </summary>
        public VersionCheckOptions UpdateCheckOption
        {
            get { return this._parameters.UpdateCheckOption; }
            set { this._parameters.UpdateCheckOption = value; }
        }

        /// <summary>
        /// Returns true when the file was read or when no file exists, in which case defaults are
        /// used. Returns false after any other error, once defaults are in place and, if
        /// userInteraction is not null, the message has been shown. If the file yields an object of
        /// none of the four types, _parameters stays as it was and true is returned.
        /// </summary>
        public bool Load(IUserInteraction userInteraction)
        {
            try
            {
                if (File.Exists(_settingsfile))
                {
                    // The reader decides from the file's contents which type to build, so the
                    // result can be any of the nested layouts below.
                    object obj = XmlSerialization.ReadVersionedObjectFromFile(this._settingsfile);

                    // Types are tested newest first, and older ones are cast through every later
                    // layout. Example: a v1_0_0 object is cast to v1_0_1, where FormStateManager
                    // becomes WindowStateManager. It is then cast to v1_5_0, gaining the Basic and
                    // Expert profiles from that constructor, and then to v1_8_0, where
                    // TelemetryEnabled keeps its default value. Every step sets the culture to the
                    // thread's current culture, so the culture stored in an old file is dropped.
                    if (obj is ApplicationSettings_v1_8_0 oNewSettings)
                        this._parameters = oNewSettings;
                    else if (obj is ApplicationSettings_v1_5_0 _v1_5_0)
                        this._parameters = (ApplicationSettings_v1_8_0)_v1_5_0;
                    else if (obj is ApplicationSettings_v1_0_1 _v1_0_1)
                        this._parameters = (ApplicationSettings_v1_8_0)(ApplicationSettings_v1_5_0)_v1_0_1;
                    else if (obj is ApplicationSettings_v1_0_0 _v1_0_0)
                        this._parameters = (ApplicationSettings_v1_8_0)(ApplicationSettings_v1_5_0)(ApplicationSettings_v1_0_1)_v1_0_0;
                }
                else
                {
                    // A missing file is not an error: defaults are used and the method returns
                    // true.
                    this._parameters = new ApplicationSettings_v1_8_0();
                }
            }
            catch (FileNotFoundException)
            {
                // A FileNotFoundException raised during the read, for example if the file is
                // removed after the existence check, is handled like a missing file. Defaults are
                // used, no message is shown, and true is returned.
                this._parameters = new ApplicationSettings_v1_8_0();
            }
            catch (Exception x)
            {
                // userInteraction may be null, and then the error passes silently. The exception's
                // Source is shown as the title.
                if (userInteraction != null)
                    userInteraction.Present(x.Message, x.Source, UserInteractionOption.Ok, UserInteractionIcon.Error);
                // Resetting here also discards any in-memory changes made since the last Load, so
                // a caller that gets false is left with plain defaults.
                this._parameters = new ApplicationSettings_v1_8_0();
                return false;
            }
            return true;
        }


        /// <summary>
        /// Always writes the v1_8_0 layout, so a file read in an older layout is rewritten in the
        /// current one by the first Save. On any exception it shows the message when
        /// userInteraction is not null and returns false; in-memory settings are untouched either
        /// way.
        /// </summary>
        public bool Save(IUserInteraction userInteraction)
        {
            try
            {
                // Creates the folder and any missing parents, and does nothing if it already
                // exists. This lets the first Save on a new machine succeed.
                Directory.CreateDirectory(Path.GetDirectoryName(_settingsfile));
                XmlSerializer<ApplicationSettings_v1_8_0>.WriteToFile(this._settingsfile, this._parameters, "");
            }
            catch (Exception x)
            {
                if (userInteraction != null)
                    userInteraction.Present(x.Message, x.Source, UserInteractionOption.Ok, UserInteractionIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up a public property of this object by name through reflection; the lookup is
        /// case-sensitive. Example: "ShowGettingStarted" returns a boxed bool. An unknown name
        /// makes GetProperty return null, and the following call throws. That exception is caught
        /// and null is returned, as it is for a null name or a getter that throws. Callers
        /// therefore cannot tell these cases apart from a property whose value is null.
        /// </summary>
        public object GetSetting(string strSettingName)
        {
            try
            {
                return this.GetType().GetProperty(strSettingName).GetValue(this, null);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Read-only. It returns the stored WindowStateManager itself, so window state is changed
        /// by mutating that object, and Save persists the changes.
        /// </summary>
        public IWindowStateManager WindowStateManager
        {
            get
            {
                return this._parameters.WindowStateManager;
            }
        }

        /// <summary>
        /// Stores and returns the array reference as given; the default is an empty array.
        /// </summary>
        public string[] MostRecentlyUsed
        {
            get { return this._parameters.MostRecentlyUsed; }
            set { this._parameters.MostRecentlyUsed = value; }
        }

        public StartupOption StartupOption
        {
            get { return this._parameters.StartupOption; }
            set { this._parameters.StartupOption = value; }
        }

        public bool ShowGettingStarted
        {
            get { return this._parameters.ShowGettingStarted; }
            set { this._parameters.ShowGettingStarted = value; }
        }

        public string DefaultNewProjectDirectory
        {
            get { return this._parameters.DefaultNewProjectDirectory; }
            set { this._parameters.DefaultNewProjectDirectory = value; }
        }

        /// <summary>
        /// No setter. The returned dictionary is the stored one, so entries added or changed
        /// through it are saved by Save.
        /// </summary>
        public IDictionary<string, string> AdditionalSettings
        {
            get { return this._parameters.AdditionalSettings; }
        }

        /// <summary>
        /// The live dictionary of profiles, keyed by profile name. It holds "Basic" and "Expert"
        /// unless a loaded file supplies something else.
        /// </summary>
        public IDictionary<String, PermissionsProfile> PermissionsProfiles
        {
            get
            {
                return this._parameters.PermissionsProfiles;
            }
        }

        /// <summary>
        /// Saved with the other settings. The banner handler in the constructor sets this and
        /// publishes TelemetryChangedEvent, but setting it here directly publishes nothing.
        /// </summary>
        public AllowTelemetryOption TelemetryEnabled
        {
            get
            {
                return this._parameters.TelemetryEnabled;
            }
            set
            {
                this._parameters.TelemetryEnabled = value;
            }
        }

        /// <summary>
        /// Oldest layout that Load recognises. Its window state field is named FormStateManager,
        /// and it is used only as the source of the cast to ApplicationSettings_v1_0_1.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public class ApplicationSettings_v1_0_0
        {
            public VersionCheckOptions UpdateCheckOption;

            /// <summary>
            /// XML carries the culture as a name. A non-empty name goes through
            /// CreateSpecificCulture, so "de" gives a specific culture such as "de-DE". An empty
            /// name falls back to the thread's current culture. Since the invariant culture's Name
            /// is "", an invariant culture saved this way reloads as the current culture.
            /// </summary>
            public string CurrentCultureName
            {
                get { return this.CurrentCulture.Name; }
                set
                {
                    if (value.Length > 0)
                        this.CurrentCulture = CultureInfo.CreateSpecificCulture(value);
                    else
                        this.CurrentCulture = CultureInfo.CurrentCulture;
                }
            }

            /// <summary>
            /// Defaults: no recent files, load the last used project at startup, and show the
            /// getting-started view.
            /// </summary>
            public string[] MostRecentlyUsed = new string[] { };
            public WindowStateManager FormStateManager = new WindowStateManager();
            public StartupOption StartupOption = StartupOption.LoadLastUsed;
            public bool ShowGettingStarted = true;
            public SerializableDictionary<String, String> AdditionalSettings = new SerializableDictionary<String, String>();
            [XmlIgnore]
            public CultureInfo CurrentCulture = CultureInfo.CurrentCulture;
            /// <summary>
            /// Default project folder is a vendor and product subfolder of the user's Documents
            /// folder, taken from SpecialFolder.Personal.
            /// </summary>
            public string DefaultNewProjectDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Example Vendor", "Choice Simulator");
        }

        /// <summary>
        /// Same fields as v1_0_0, with the window state field renamed WindowStateManager.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public class ApplicationSettings_v1_0_1
        {
            public VersionCheckOptions UpdateCheckOption;

            public string CurrentCultureName
            {
                get { return this.CurrentCulture.Name; }
                set
                {
                    if (value.Length > 0)
                        this.CurrentCulture = CultureInfo.CreateSpecificCulture(value);
                    else
                        this.CurrentCulture = CultureInfo.CurrentCulture;
                }
            }
            /// <summary>
            /// Copies each stored field by assignment and maps FormStateManager onto
            /// WindowStateManager. The culture is not carried over; it is taken from the running
            /// thread.
            /// </summary>
            public static explicit operator ApplicationSettings_v1_0_1(ApplicationSettings_v1_0_0 oOldSettings)
            {
                return new ApplicationSettings_v1_0_1
                {
                    MostRecentlyUsed = oOldSettings.MostRecentlyUsed,
                    WindowStateManager = oOldSettings.FormStateManager,
                    UpdateCheckOption = oOldSettings.UpdateCheckOption,
                    StartupOption=oOldSettings.StartupOption,
                    ShowGettingStarted=oOldSettings.ShowGettingStarted,
                    AdditionalSettings = oOldSettings.AdditionalSettings,
                    DefaultNewProjectDirectory = oOldSettings.DefaultNewProjectDirectory,
                    CurrentCulture = CultureInfo.CurrentCulture
                };
            }

            public string[] MostRecentlyUsed = new string[] { };
            public WindowStateManager WindowStateManager = new WindowStateManager();
            public StartupOption StartupOption = StartupOption.LoadLastUsed;
            public bool ShowGettingStarted = true;
            public SerializableDictionary<String, String> AdditionalSettings = new SerializableDictionary<String, String>();
            [XmlIgnore]
            public CultureInfo CurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
            public string DefaultNewProjectDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Example Vendor", "Choice Simulator");
        }
       
        /// <summary>
        /// Adds PermissionsProfiles to the v1_0_1 fields.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public class ApplicationSettings_v1_5_0
        {
            public VersionCheckOptions UpdateCheckOption;

            public string CurrentCultureName
            {
                get { return this.CurrentCulture.Name; }
                set
                {
                    if (value.Length > 0)
                        this.CurrentCulture = CultureInfo.CreateSpecificCulture(value);
                    else
                        this.CurrentCulture = CultureInfo.CurrentCulture;
                }
            }

            /// <summary>
            /// PermissionsProfiles is not in this initializer. The constructor runs before the
            /// initializer assignments, so the result keeps the Basic and Expert defaults built
            /// there.
            /// </summary>
            public static explicit operator ApplicationSettings_v1_5_0(ApplicationSettings_v1_0_1 oOldSettings)
            {
                return new ApplicationSettings_v1_5_0
                {
                    MostRecentlyUsed = oOldSettings.MostRecentlyUsed,
                    WindowStateManager = oOldSettings.WindowStateManager,
                    UpdateCheckOption = oOldSettings.UpdateCheckOption,
                    StartupOption = oOldSettings.StartupOption,
                    ShowGettingStarted = oOldSettings.ShowGettingStarted,
                    AdditionalSettings = oOldSettings.AdditionalSettings,
                    DefaultNewProjectDirectory = oOldSettings.DefaultNewProjectDirectory,
                    CurrentCulture = CultureInfo.CurrentCulture
                };
            }

            public string[] MostRecentlyUsed = new string[] { };
            public WindowStateManager WindowStateManager = new WindowStateManager();
            public StartupOption StartupOption = StartupOption.LoadLastUsed;
            public bool ShowGettingStarted = true;
            public SerializableDictionary<String, String> AdditionalSettings = new SerializableDictionary<string, string>();

            /// <summary>
            /// Named permission profiles; each maps a SimulatorPermission to a pair of bools.
            /// </summary>
            public SerializableDictionary<String, PermissionsProfile> PermissionsProfiles = new SerializableDictionary<string, PermissionsProfile>();

            [XmlIgnore]
            public CultureInfo CurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
            public string DefaultNewProjectDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Example Vendor", "Choice Simulator");

            /// <summary>
            /// Seeds two profiles, each listing the same 26 SimulatorPermission entries. Basic maps
            /// 13 of them to (false, false), 4 to (true, false) and 9 to (true, true). The indexer
            /// assignment replaces any existing entry with the same key.
            /// </summary>
            public ApplicationSettings_v1_5_0()
            {
                PermissionsProfiles["Basic"] = new PermissionsProfile
                {
                    {SimulatorPermission.ProjectData, (false,false)},
                    {SimulatorPermission.ProjectDataUtilityRuns, (false, false) },
                    {SimulatorPermission.NewProject, (false, false) },
                    {SimulatorPermission.ClientSimulations, (false, false) },
                    {SimulatorPermission.UtilityRun, (false, false) },            
                    {SimulatorPermission.AttributeInfo, (true, false) },
                    {SimulatorPermission.ConditionalPrice, (true,false)},
                    {SimulatorPermission.PricingInfo, (true, false) },
                    {SimulatorPermission.Prohibitions, (true, false) },
                    {SimulatorPermission.UtilityReport, (true, true) },
                    {SimulatorPermission.ExcelReport, (true, true) },
                    {SimulatorPermission.PowerPointReport, (true, true) },
                    {SimulatorPermission.SimulationMethod, (true, true) },
                    {SimulatorPermission.SimulationMethodSettings, (false, false) },
                    {SimulatorPermission.RangeBehavior, (true, true) },
                    {SimulatorPermission.RangeBehaviorSettings, (false, false) },
                    {SimulatorPermission.NoneOption, (true, true) },
                    {SimulatorPermission.Metrics, (false, false) },
                    {SimulatorPermission.Segments, (true, true) },
                    {SimulatorPermission.Weighting, (false, false) },
                    {SimulatorPermission.ProductAvailability, (false, false) },
                    {SimulatorPermission.ProductAwareness, (false, false) },
                    {SimulatorPermission.ShareAdjustment, (false, false) },
                    {SimulatorPermission.Exponent, (false, false) },
                    {SimulatorPermission.IndividualResults, (true, true) },
                    {SimulatorPermission.NettedShares, (true, true) }
                };

                // Expert maps every entry to (true, true) except ProjectDataUtilityRuns,
                // NewProject and ClientSimulations, which are (false, false).
                PermissionsProfiles["Expert"] = new PermissionsProfile
                {
                    {SimulatorPermission.ProjectData, (true, true)},
                    {SimulatorPermission.ProjectDataUtilityRuns, (false, false) },
                    {SimulatorPermission.NewProject, (false, false) },
                    {SimulatorPermission.ClientSimulations, (false, false) },
                    {SimulatorPermission.UtilityRun, (true, true) },
                    {SimulatorPermission.AttributeInfo, (true,true)},
                    {SimulatorPermission.ConditionalPrice, (true, true) },
                    {SimulatorPermission.PricingInfo, (true, true) },
                    {SimulatorPermission.Prohibitions, (true, true) },
                    {SimulatorPermission.UtilityReport, (true, true) },
                    {SimulatorPermission.ExcelReport, (true, true) },
                    {SimulatorPermission.PowerPointReport, (true, true) },
                    {SimulatorPermission.SimulationMethod, (true, true) },
                    {SimulatorPermission.SimulationMethodSettings, (true, true) },
                    {SimulatorPermission.RangeBehavior, (true, true) },
                    {SimulatorPermission.RangeBehaviorSettings, (true, true) },
                    {SimulatorPermission.NoneOption, (true, true) },
                    {SimulatorPermission.Metrics, (true, true) },
                    {SimulatorPermission.Segments, (true, true) },
                    {SimulatorPermission.Weighting, (true, true) },
                    {SimulatorPermission.ProductAvailability, (true, true) },
                    {SimulatorPermission.ProductAwareness, (true, true) },
                    {SimulatorPermission.ShareAdjustment, (true, true) },
                    {SimulatorPermission.Exponent, (true, true) },
                    {SimulatorPermission.IndividualResults, (true, true) },
                    {SimulatorPermission.NettedShares, (true, true) }
                };
            }
        }

        /// <summary>
        /// Current layout, the type _parameters always holds and the only one Save writes. It adds
        /// TelemetryEnabled to the v1_5_0 fields.
        /// </summary>
        public class ApplicationSettings_v1_8_0
        {
            public VersionCheckOptions UpdateCheckOption;

            /// <summary>
            /// Not set by the cast from v1_5_0, so settings upgraded from older files start at the
            /// enum's default value.
            /// </summary>
            public AllowTelemetryOption TelemetryEnabled;

            public string CurrentCultureName
            {
                get { return this.CurrentCulture.Name; }
                set
                {
                    if (value.Length > 0)
                        this.CurrentCulture = CultureInfo.CreateSpecificCulture(value);
                    else
                        this.CurrentCulture = CultureInfo.CurrentCulture;
                }
            }

            /// <summary>
            /// Unlike the previous cast, this one assigns PermissionsProfiles from the old object.
            /// The defaults built by this constructor are discarded, and profiles stored in a
            /// v1_5_0 file survive the upgrade.
            /// </summary>
            public static explicit operator ApplicationSettings_v1_8_0(ApplicationSettings_v1_5_0 oldSettings)
            {
                return new ApplicationSettings_v1_8_0
                {
                    MostRecentlyUsed = oldSettings.MostRecentlyUsed,
                    WindowStateManager = oldSettings.WindowStateManager,
                    UpdateCheckOption = oldSettings.UpdateCheckOption,
                    StartupOption = oldSettings.StartupOption,
                    ShowGettingStarted = oldSettings.ShowGettingStarted,
                    AdditionalSettings = oldSettings.AdditionalSettings,
                    PermissionsProfiles = oldSettings.PermissionsProfiles,
                    DefaultNewProjectDirectory = oldSettings.DefaultNewProjectDirectory,
                    CurrentCulture = CultureInfo.CurrentCulture
                };
            }

            public string[] MostRecentlyUsed = new string[] { };
            public WindowStateManager WindowStateManager = new WindowStateManager();
            public StartupOption StartupOption = StartupOption.LoadLastUsed;
            public bool ShowGettingStarted = true;
            public SerializableDictionary<String, String> AdditionalSettings = new SerializableDictionary<string, string>();

            public SerializableDictionary<String, PermissionsProfile> PermissionsProfiles = new SerializableDictionary<string, PermissionsProfile>();

            [XmlIgnore]
            public CultureInfo CurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
            public string DefaultNewProjectDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Example Vendor", "Choice Simulator");

            /// <summary>
            /// Seeds the same two tables as the v1_5_0 constructor, entry for entry. A fresh
            /// default object and one upgraded from a file without profiles therefore start with
            /// identical profiles.
            /// </summary>
            public ApplicationSettings_v1_8_0()
            {
                PermissionsProfiles["Basic"] = new PermissionsProfile
                {
                    {SimulatorPermission.ProjectData, (false,false)},
                    {SimulatorPermission.ProjectDataUtilityRuns, (false, false) },
                    {SimulatorPermission.NewProject, (false, false) },
                    {SimulatorPermission.ClientSimulations, (false, false) },
                    {SimulatorPermission.UtilityRun, (false, false) },            
                    {SimulatorPermission.AttributeInfo, (true, false) },
                    {SimulatorPermission.ConditionalPrice, (true,false)},
                    {SimulatorPermission.PricingInfo, (true, false) },
                    {SimulatorPermission.Prohibitions, (true, false) },
                    {SimulatorPermission.UtilityReport, (true, true) },
                    {SimulatorPermission.ExcelReport, (true, true) },
                    {SimulatorPermission.PowerPointReport, (true, true) },
                    {SimulatorPermission.SimulationMethod, (true, true) },
                    {SimulatorPermission.SimulationMethodSettings, (false, false) },
                    {SimulatorPermission.RangeBehavior, (true, true) },
                    {SimulatorPermission.RangeBehaviorSettings, (false, false) },
                    {SimulatorPermission.NoneOption, (true, true) },
                    {SimulatorPermission.Metrics, (false, false) },
                    {SimulatorPermission.Segments, (true, true) },
                    {SimulatorPermission.Weighting, (false, false) },
                    {SimulatorPermission.ProductAvailability, (false, false) },
                    {SimulatorPermission.ProductAwareness, (false, false) },
                    {SimulatorPermission.ShareAdjustment, (false, false) },
                    {SimulatorPermission.Exponent, (false, false) },
                    {SimulatorPermission.IndividualResults, (true, true) },
                    {SimulatorPermission.NettedShares, (true, true) }
                };

                // Identical to the Expert table in v1_5_0: all entries (true, true) except the
                // same three that are (false, false).
                PermissionsProfiles["Expert"] = new PermissionsProfile
                {
                    {SimulatorPermission.ProjectData, (true, true)},
                    {SimulatorPermission.ProjectDataUtilityRuns, (false, false) },
                    {SimulatorPermission.NewProject, (false, false) },
                    {SimulatorPermission.ClientSimulations, (false, false) },
                    {SimulatorPermission.UtilityRun, (true, true) },
                    {SimulatorPermission.AttributeInfo, (true,true)},
                    {SimulatorPermission.ConditionalPrice, (true, true) },
                    {SimulatorPermission.PricingInfo, (true, true) },
                    {SimulatorPermission.Prohibitions, (true, true) },
                    {SimulatorPermission.UtilityReport, (true, true) },
                    {SimulatorPermission.ExcelReport, (true, true) },
                    {SimulatorPermission.PowerPointReport, (true, true) },
                    {SimulatorPermission.SimulationMethod, (true, true) },
                    {SimulatorPermission.SimulationMethodSettings, (true, true) },
                    {SimulatorPermission.RangeBehavior, (true, true) },
                    {SimulatorPermission.RangeBehaviorSettings, (true, true) },
                    {SimulatorPermission.NoneOption, (true, true) },
                    {SimulatorPermission.Metrics, (true, true) },
                    {SimulatorPermission.Segments, (true, true) },
                    {SimulatorPermission.Weighting, (true, true) },
                    {SimulatorPermission.ProductAvailability, (true, true) },
                    {SimulatorPermission.ProductAwareness, (true, true) },
                    {SimulatorPermission.ShareAdjustment, (true, true) },
                    {SimulatorPermission.Exponent, (true, true) },
                    {SimulatorPermission.IndividualResults, (true, true) }, 
                    {SimulatorPermission.NettedShares, (true, true) }
                };
            }
        }
    }
}
