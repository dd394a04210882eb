/*
 * Starts the WPF simulator and fixes the order of its startup steps. Application_Startup runs them
 * in turn: feature flags, a license refresh, the splash screen, user settings, numeric editor
 * styles, an optional language override, an optional update check and telemetry. It then builds
 * the main window and its view model and opens a project named on the command line or taken from
 * the recent list. The license manager, settings and telemetry it stores in
 * GlobalApplicationProperties are read by later steps and released in Application_Exit. An
 * exception thrown directly in the startup sequence is written to error.txt and shown, and the
 * application shuts down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Infragistics.Windows.Editors;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Web.VersionChecker.DesktopClient.Abstractions;
using BRASATEC.Web.VersionChecker.DesktopClient.Core;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for app.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class SimulatorApp : System.Windows.Application
    {
        public static readonly string MessageBoxTitle = "Valletec Software Choice Simulator";
        public static readonly string OpenFileFilter = "Simulator Files (*.sim)|*.sim";
        /// <summary>
        /// File dialog filters are written as pairs of display text and pattern, separated by '|';
        /// this one offers all utility files together and then each extension on its own.
        /// </summary>
        public static readonly string NewFileFilter = "Utility Files (*.hbu,*.csv)|*.hbu;*.csv|Legacy Utility Files (*.hbu)|*.hbu|Comma-separated Values (*.csv)|*.csv";
        public static readonly string SaveFileFilter = "Simulator Files (*.sim)|*.sim";
        public static readonly string HelpFile = "IXTALIA.chm";
        public static readonly string ManualFile = "IXTALIA_Manual.pdf";

        /// <summary>
        /// Holds license-server error messages that arrive while no main window is available or off
        /// the UI thread, so they are stored rather than shown in a message box.
        /// </summary>
        internal static IList<string> LoadErrors { get; private set; } = new List<string>();
        /// <summary>
        /// Stays null unless startup found update checks enabled and a base URL configured.
        /// </summary>
        internal static VersionCheckerClient VersionChecker { get; private set; }

        private SimulatorApp()
        {
            InitializeComponent();
        }

        // set valid numeric formats for the whole application
        internal static void SetNumericStylesForApplication()
        {
            // Reads the culture from the settings stored in GlobalApplicationProperties, so this
            // method must run only after Application_Startup has assigned them.
            ISimulatorApplicationSettings settings = GlobalApplicationProperties.AppSettings;
            // normal
            Style normalExampleStyle = new Style(typeof(XamNumericEditor), Infragistics.Windows.Themes.EditorsResourceSet<Infragistics.Windows.Themes.EditorsOffice2013.Locator>.XamNumericEditor);
            normalExampleStyle.Setters.Add(new Setter(XamNumericEditor.FormatProviderProperty, settings.CurrentCulture.NumberFormat));
            normalExampleStyle.Setters.Add(new Setter(XamNumericEditor.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Right));
            normalExampleStyle.Setters.Add(new Setter(XamNumericEditor.MaskProperty, "{double:-10.5}"));
            normalExampleStyle.Setters.Add(new Setter(XamMaskedEditor.TrimFractionalZerosProperty, true));
            normalExampleStyle.Setters.Add(new Setter(XamMaskedEditor.PromptCharProperty, '\0'));
            normalExampleStyle.Setters.Add(new Setter(XamMaskedEditor.PadCharProperty, '\0'));
            normalExampleStyle.Setters.Add(new Setter(XamMaskedEditor.SpinIncrementProperty, "0"));
            // Registering under the type key makes this the implicit style for every
            // XamNumericEditor that does not name another style.
            Current.Resources[typeof(XamNumericEditor)] = normalExampleStyle;
            // The same style object is also given a name so a view can refer to it explicitly or
            // base a variant on it.
            Current.Resources["StandardNumericEditorStyle"] = normalExampleStyle; //so easier to change individually in each view:

            // positive
            Style positiveExampleStyle = new Style(typeof(XamNumericEditor), Infragistics.Windows.Themes.EditorsResourceSet<Infragistics.Windows.Themes.EditorsOffice2013.Locator>.XamNumericEditor);
            positiveExampleStyle.Setters.Add(new Setter(XamNumericEditor.FormatProviderProperty, settings.CurrentCulture.NumberFormat));
            positiveExampleStyle.Setters.Add(new Setter(XamNumericEditor.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Right));
            // Same setters as the standard style except the mask, which has no leading minus,
            // unlike the standard mask.
            positiveExampleStyle.Setters.Add(new Setter(XamNumericEditor.MaskProperty, "{double:10.5}"));
            positiveExampleStyle.Setters.Add(new Setter(XamMaskedEditor.TrimFractionalZerosProperty, true));
            positiveExampleStyle.Setters.Add(new Setter(XamMaskedEditor.PromptCharProperty, '\0'));
            positiveExampleStyle.Setters.Add(new Setter(XamMaskedEditor.PadCharProperty, '\0'));
            positiveExampleStyle.Setters.Add(new Setter(XamMaskedEditor.SpinIncrementProperty, "0"));
            Current.Resources["PositiveNumericEditorStyle"] = positiveExampleStyle;

            // percentage
            Style percentageExampleStyle = new Style(typeof(XamNumericEditor), Infragistics.Windows.Themes.EditorsResourceSet<Infragistics.Windows.Themes.EditorsOffice2013.Locator>.XamNumericEditor);
            percentageExampleStyle.Setters.Add(new Setter(XamNumericEditor.FormatProviderProperty, settings.CurrentCulture.NumberFormat));
            percentageExampleStyle.Setters.Add(new Setter(XamNumericEditor.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Right));
            // The percent sign is part of the mask, so the editor shows it after the number.
            percentageExampleStyle.Setters.Add(new Setter(XamNumericEditor.MaskProperty, "{double:3.5}%"));
            percentageExampleStyle.Setters.Add(new Setter(XamMaskedEditor.TrimFractionalZerosProperty, true));
            percentageExampleStyle.Setters.Add(new Setter(XamMaskedEditor.PromptCharProperty, '\0'));
            percentageExampleStyle.Setters.Add(new Setter(XamMaskedEditor.PadCharProperty, '\0'));
            percentageExampleStyle.Setters.Add(new Setter(XamMaskedEditor.SpinIncrementProperty, "0"));
            Current.Resources["PercentageNumericEditorStyle"] = percentageExampleStyle;
        }

        private static void InitializeFeatureFlags()
        {
            bool popupEnabled = false;
            // Override values come from a JSON file at the default path, and other values are
            // looked up by key in the app.config appSettings; the flags popup is passed as
            // disabled.
            Shared.FeatureFlags.FeatureFlags.Initialize(
                new Shared.FeatureFlags.JsonFileFeatureFlagOverrideStore(Shared.FeatureFlags.FeatureFlags.GetDefaultOverrideFilePath()),
                key => System.Configuration.ConfigurationManager.AppSettings[key],
                popupEnabled
            );
        }

        /// <summary>
        /// The method is async void because it is an event handler, so awaits inside it return
        /// control to the dispatcher while they run, and exceptions reach only the surrounding try.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs startupEventArgs)
        {
            try
            {
                InitializeFeatureFlags();

                // initialize License Manager
                GlobalApplicationProperties.LicenseManager = new LicenseManager(new Desktop.Licensing.LicenseManager.Licensing(null), SystemEvents.Events);
                // Licenses are refreshed and awaited before the splash screen, so a slow license
                // server delays everything that follows.
                await GlobalApplicationProperties.LicenseManager.UpdateLicensesAsync();

                // hook in license server error handler
                GlobalApplicationProperties.LicenseManager.Events.GetEvent<LicensingErrorEvent>().Subscribe(async errormessage =>
               {
                   // Signs out first, so the user is already signed out when the error message is
                   // shown or queued.
                   await GlobalApplicationProperties.LicenseManager.SignOutAsync();
                   // CheckAccess is true only on the dispatcher thread; with no main window there
                   // is no owner for the message box, so the message goes to LoadErrors instead.
                   if (Current.CheckAccess() && Current.MainWindow != null)
                       this.Dispatcher.Invoke(() => MessageBox.Show(Current.MainWindow,
                       $"The following error occurred while communicating with the Valletec Software Account server:\n{ errormessage }",
                       "Valletec Software Account",
                       MessageBoxButton.OK,
                       MessageBoxImage.Asterisk));
                   else
                   {
                       LoadErrors.Add($"The following error occurred while communicating with the Valletec Software Account server:\n{ errormessage }");
                   }
               });
                
                // get the current dpi
                double dpiScale = 96.0;
                // A Graphics for the null window handle reports the screen DPI; the default of 96
                // holds only if this block is never reached.
                using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                {
                    dpiScale = g.DpiX;
                }
                // select an image size based on the current resolution:
                double currentWidth = SystemParameters.PrimaryScreenWidth * (dpiScale / 96.0);
                // The two checks run one after the other, so the second can override the first. At
                // 1920 pixels wide both ratios exceed 0.3 (0.55 and 0.41), giving 530x360. At
                // 3000, 1060/3000 is 0.35 but 795/3000 is 0.27, giving 795x540. At 3840 both are
                // below 0.3, so 1060x720 stays.
                string splashName = @"Resources\splash-1060x720.png";
                if ((1060.0 / currentWidth) > 0.3)
                    splashName = @"Resources\splash-795x540.png";
                if ((795.0 / currentWidth) > 0.3)
                    splashName = @"Resources\splash-530x360.png";

                // show a splash screen
                var splash = new SplashScreen(splashName);
                // Passing true lets the splash close itself once the application has finished
                // starting up.
                splash.Show(true);

                // Loading may ask the user questions through message boxes. Assigning to
                // GlobalApplicationProperties must come before SetNumericStylesForApplication,
                // which reads the culture from it.
                ApplicationSettings settings = new ApplicationSettings(null);
                settings.Load(new MessageBoxUserInteraction());
                GlobalApplicationProperties.AppSettings = settings;

                // set the right chm file name
                HelpProvider.HelpFile = HelpFile;

                // set numeric style for application
                SetNumericStylesForApplication();

                // An optional CustomLanguage.xaml beside the executable replaces the built-in
                // string dictionary, so views using those resource keys pick up the custom text.
                string sLanguageFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomLanguage.xaml");
                if (File.Exists(sLanguageFile))
                {
                    using (FileStream fs = new FileStream(sLanguageFile, FileMode.Open, FileAccess.Read))
                    {
                        var res = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(fs);
                        // First throws if no merged dictionary has the source
                        // StringResources.xaml, and the outer catch then ends startup.
                        var d = Current.Resources.MergedDictionaries.Where(x => x.Source.OriginalString == "StringResources.xaml").First() as ResourceDictionary;
                        System.Windows.Application.Current.Resources.MergedDictionaries.Remove(d);
                        Current.Resources.MergedDictionaries.Add(res);
                    }
                }

                // check for updates
                if (settings.UpdateCheckOption != VersionCheckOptions.DoNotUpdate && !string.IsNullOrWhiteSpace(System.Configuration.ConfigurationManager.AppSettings["VersionCheckerBaseUrl"]))
                {
                    // The HttpClient gets the configured base address, so the checker's requests
                    // are relative to it.
                    VersionChecker = new VersionCheckerClient(new HttpClient { BaseAddress = new Uri(System.Configuration.ConfigurationManager.AppSettings["VersionCheckerBaseUrl"]) });

                    // Reads the version from the executable's own assembly metadata, which is what
                    // gets compared with the server's latest version.
                    Version currentVersion = Assembly.LoadFile(System.Windows.Forms.Application.ExecutablePath).GetName(false).Version;
                    var updateCheck = await VersionChecker.CheckForUpdateAsync("IXTALIA", currentVersion);
                    // A failed check or an equal or older latest version shows nothing; the update
                    // window opens as a modal dialog before the main window exists.
                    if (updateCheck.Successful && updateCheck.Model.Latest.Version > currentVersion)
                    {
                        var versionUpdateWindow = new VersionUpdateWindow { ShowStartupOption = false };
                        versionUpdateWindow.Initialize(updateCheck.Model, settings.UpdateCheckOption, true);
                        versionUpdateWindow.ShowDialog();
                    }
                }

                // Telemetry is created here from the saved setting, and afterwards only through
                // the event below.
                if (settings.TelemetryEnabled == AllowTelemetryOption.Yes)
                {
                    GlobalApplicationProperties.Telemetry = new Telemetry
                    {
                        ProductId = "IXTALIA",
                        Enabled = true
                    };
                }
                // Changing the option at run time replaces the telemetry object with a new one or
                // clears it, so callers must allow GlobalApplicationProperties.Telemetry to be
                // null.
                SystemEvents.Events.GetEvent<TelemetryChangedEvent>().Subscribe(option =>
                {
                    if (option == AllowTelemetryOption.Yes)
                    {
                        GlobalApplicationProperties.Telemetry = new Telemetry
                        {
                            ProductId = "IXTALIA",
                            Enabled = true
                        };
                    }
                    else
                    {
                        GlobalApplicationProperties.Telemetry = null;
                    }
                });

                // see if the user has passed in a Simulator package filename to load
                var cmdLineArgs = startupEventArgs.Args;
                // if they passed a filename to load, load it:
                string strProject = string.Empty;
                // Only the first command-line argument is used as the project path; any further
                // arguments are ignored.
                if (cmdLineArgs != null && cmdLineArgs.Length > 0)
                {
                    strProject = cmdLineArgs[0];
                }
                // The recent list's first entry is treated as the last used project.
                string[] mruProjects = MostRecentProjectManager.RecentProjects.Select(p => p.FullPath).ToArray();

                // we should load the most recent project (if one exists) or we should create a new file:
                if (string.IsNullOrEmpty(strProject) && GlobalApplicationProperties.AppSettings.StartupOption == StartupOption.LoadLastUsed && mruProjects.Length > 0)
                {
                    // Falls back to the most recent project only when no path came from the
                    // command line and the startup option asks for the last used project.
                    strProject = mruProjects[0];
                }
                // A path that is not an existing file is cleared, so the window opens with no
                // project loaded.
                if (!File.Exists(strProject))
                {
                    strProject = string.Empty;
                }
                // The window state manager is attached under the key "MainWindow", which ties this
                // window's saved placement to that key.
                MainWindow mw = new MainWindow();
                GlobalApplicationProperties.AppSettings.WindowStateManager.Attach("MainWindow", mw);
                // A new empty project view model is bound before the window is shown; a file named
                // at startup is loaded into it once the window has loaded.
                ProjectViewModel TheVM = ProjectViewModel.CreateNew(true, null, null);
                mw.DataContext = TheVM;
                mw.Loaded += async delegate (object o, RoutedEventArgs re)
                {
                    try
                    {
                        // With no path, or when loading returns false, the application menu opens
                        // so the user can choose a file; an exception while loading is shown, and
                        // the empty project stays.
                        if (string.IsNullOrEmpty(strProject) || !(await TheVM.LoadFromSimulatorPackageFileAsync(strProject, false)))
                        {
                            mw.ApplicationMenu2010.IsOpen = true;
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("The following error occurred loading '{0}':\n{1}", strProject, e.Message), MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                };
                mw.Closed += delegate (object o, EventArgs re)
                {
                    // Closing the main window ends the application, because it is shown modally
                    // from this handler.
                    this.Shutdown();
                };
                // ShowDialog keeps this handler waiting until the main window closes.
                mw.ShowDialog();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                // Removing the product version from the per-user data path gives a folder that
                // stays the same across versions, and error.txt there holds the full exception
                // text.
                File.WriteAllText(Path.Combine(System.Windows.Forms.Application.UserAppDataPath.Replace(System.Windows.Forms.Application.ProductVersion, string.Empty), "error.txt"), e.ToString());
                MessageWindow message = new MessageWindow
                {
                    Title = MessageBoxTitle,
                    Message = e.Message
                };
                message.ShowDialog();
                this.Shutdown();
            }
        }

        /// <summary>
        /// Settings are saved only when they are the concrete ApplicationSettings type that startup
        /// created; if startup failed before assigning them, nothing is saved.
        /// </summary>
        private void Application_Exit(object sender, System.Windows.ExitEventArgs e)
        {
            // Save user settings
            if (GlobalApplicationProperties.AppSettings is ApplicationSettings settings)
            {
                settings.Save(new MessageBoxUserInteraction());
            }

            (GlobalApplicationProperties.Telemetry as IDisposable)?.Dispose();
            // Telemetry is disposed only if it implements IDisposable. Both calls are
            // null-conditional because either object may never have been created.
            GlobalApplicationProperties.LicenseManager?.Dispose();
        }
    }
}
