/*
 * Runs one setup window in install, update or uninstall mode, chosen by paired command-line
 * options, and drives an external setup engine process. Main parses the arguments and builds the
 * controller, which loads the window from embedded XAML and wires its controls. Main then returns
 * the controller's exitCode as the process result. Start checks the folder, running copies and
 * write access, then launches the engine with switches taken from the checkboxes. Meanwhile a
 * timer rereads the status log whose path is handed to the engine, so the progress text follows
 * the reported stages. Localize recomputes the visible strings from the current flags, so it is
 * called again after each state change.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Automation;
using System.Windows.Threading;
using System.Collections.Generic;

namespace PinTime.Setup
{
    internal sealed class InstallerUi
    {
        private const string DefaultAppDirectoryName = "PinTime App";
        /// <summary>
        /// Setup-specific result codes. The UI sets the protected, shared and missing-binary codes
        /// from its own checks. FailureMessage gives each of the five its own message when it comes
        /// back as a result.
        /// </summary>
        private const int ProtectedDirectoryExitCode = 0xDEAE;
        private const int WebView2ExitCode = 0xDEAF;
        private const int FilesBusyExitCode = 0xDEB0;
        private const int MissingBinaryExitCode = 0xDEB1;
        private const int SharedDirectoryExitCode = 0xDEB2;
        /// <summary>
        /// 200 MiB, or 209,715,200 bytes. It is only used after a failure, to pick the disk-full
        /// message.
        /// </summary>
        private const long LowDiskBytes = 200L * 1024 * 1024;
        /// <summary>
        /// Polled every 250 ms in Start, so an update checks for running copies about 40 times
        /// before it proceeds anyway.
        /// </summary>
        private static readonly TimeSpan UpdateExitWait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Static because Main's catch block reads it after the controller may never have been
        /// built.
        /// </summary>
        private static bool backendStarted;

        private readonly Dictionary<string, string> options;
        private readonly Window window;
        private readonly bool uninstall, update, relaunch;
        private readonly string relaunchArgs;
        private readonly bool preview;
        /// <summary>
        /// True when the binary already sits in the folder, when a legacy binary is named, or in
        /// update mode. It switches the text and options to their existing-install forms.
        /// </summary>
        private bool installed;
        /// <summary>
        /// busy blocks a second Start and blocks closing. purgeConfirmed makes data removal take
        /// two presses of the primary button. closed and reopened stop a second window close or a
        /// second relaunch.
        /// </summary>
        private bool busy, complete, purgeConfirmed, detailsCopied, closed, reopened, statusReady;
        /// <summary>
        /// Null means the default progress text for the mode; ReadStatus sets a stage-specific key.
        /// </summary>
        private string progressKey;
        /// <summary>
        /// The exit code starts at 1223 and is returned when the window closes before any attempt
        /// succeeds or fails.
        /// </summary>
        private int language, exitCode = 1223;
        private string lastError;
        private string installDirectory;
        /// <summary>
        /// A fixed name under the temp folder, so BeginStatus overwrites the previous run's log on
        /// each attempt.
        /// </summary>
        private readonly string statusPath = Path.Combine(Path.GetTempPath(), "PinTime-setup.log");
        /// <summary>
        /// In-memory copy of the log lines. It goes into the copied details and is replaced by the
        /// file contents whenever the file has at least as many lines.
        /// </summary>
        private List<string> status = new List<string>();

        /// <summary>
        /// WPF windows need a single-threaded apartment thread, hence the attribute on the entry
        /// point.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                Application app = new Application();
                InstallerUi controller = new InstallerUi(Parse(args));
                app.Run(controller.window);
                return controller.exitCode;
            }
            catch (Exception ex)
            {
                // A crash before or during the run is written to a separate log. Failures to write
                // it are swallowed so an exit code is still returned.
                try
                {
                    File.WriteAllText(Path.Combine(Path.GetTempPath(),
                        "PinTime-setup-ui.log"), ex.ToString());
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
                // Once the engine has been started, a crash reports 1603 instead of the pre-start
                // code.
                return backendStarted ? 1603 : 0xDEAD;
            }
        }

        /// <summary>
        /// Arguments must come as "--name value" pairs, for example
        /// ["--mode","update","--relaunch","1"] gives {mode: update, relaunch: 1}. An odd count or
        /// a name without "--" throws. A repeated name also throws from Dictionary.Add, and names
        /// are case-sensitive.
        /// </summary>
        private static Dictionary<string, string> Parse(string[] args)
        {
            Dictionary<string, string> map =
                new Dictionary<string, string>(StringComparer.Ordinal);
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 >= args.Length || !args[i].StartsWith("--",
                    StringComparison.Ordinal))
                {
                    throw new ArgumentException("Invalid setup arguments");
                }
                map.Add(args[i].Substring(2), args[i + 1]);
            }
            return map;
        }

        /// <summary>
        /// An option given with an empty value returns that empty string, not the fallback.
        /// </summary>
        private string Option(string name, string fallback)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : fallback;
        }

        private InstallerUi(Dictionary<string, string> args)
        {
            options = args;
            string mode = Option("mode", "install");
            if (mode != "install" && mode != "update" && mode != "uninstall")
                throw new ArgumentException("Invalid setup mode");
            uninstall = mode == "uninstall";
            update = mode == "update";
            // Relaunching is only honoured in update mode; in other modes a relaunch option is
            // ignored.
            relaunch = update && Option("relaunch", "0") == "1";
            relaunchArgs = Option("relaunch-args", "");
            // The relaunch arguments later go verbatim into the launch command line, so only
            // letters, digits, '-', '_', '=' and spaces are allowed. For example "--tray mode=1"
            // passes and "a;b" throws.
            foreach (char ch in relaunchArgs)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '-' && ch != '_' &&
                    ch != '=' && ch != ' ')
                    throw new ArgumentException("Invalid relaunch arguments");
            }
            preview = Option("preview", "false") == "true";
            // The engine path must name an existing file unless preview mode simulates the run.
            if (!preview && !File.Exists(Option("engine", "")))
                throw new ArgumentException("Missing setup engine");
            string binary = Option("binary", "PinTimeApp.exe");
            // The binary must be a bare file name ending in .exe. "bin\\App.exe" fails because
            // GetFileName returns only "App.exe".
            if (Path.GetFileName(binary) != binary ||
                !binary.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid application binary");
            string defaultDir = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), "Programs",
                DefaultAppDirectoryName);
            installDirectory = Option("install-dir", defaultDir);

            // Every Element lookup below throws if the loaded XAML lacks the named element, so a
            // missing element stops construction and Main catches the exception.
            using (Stream xaml = Resource("Window.xaml"))
                window = (Window)XamlReader.Load(xaml);
            using (Stream icon = Resource("Icon.ico"))
                window.Icon = BitmapFrame.Create(icon,
                    BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            Element<Image>("BrandImage").Source = LoadImage("Brand.png");
            Element<Image>("HeroImage").Source = LoadImage("Hero.png");
            RenderOptions.SetBitmapScalingMode(Element<Image>("HeroImage"),
                BitmapScalingMode.NearestNeighbor);

            // The item order defines the language index used by ResolveLanguageIndex, LocaleTag,
            // NsisLanguageId, InstallerFontStack and text lookup: 0 Simplified Chinese, 1 English,
            // 2 Japanese, 3 Korean, 4 Traditional Chinese.
            ComboBox languages = Element<ComboBox>("LanguagePicker");
            languages.Items.Add("简体中文");
            languages.Items.Add("English");
            languages.Items.Add("日本語");
            languages.Items.Add("한국어");
            languages.Items.Add("繁體中文");
            string startLocale = Option("language", CultureInfo.CurrentUICulture.Name);
            language = ResolveLanguageIndex(startLocale);
            languages.SelectedIndex = language;
            languages.SelectionChanged += delegate
            {
                // SelectedIndex is -1 while the selection is cleared; that state is ignored so the
                // index stays valid.
                if (languages.SelectedIndex < 0) return;
                language = languages.SelectedIndex;
                Localize();
            };
            Element<TextBox>("DirectoryBox").Text = installDirectory;
            // Checked by the same bare-name and .exe rule as the binary option.
            string legacyBinary = Option("legacy-binary", "");
            if (legacyBinary.Length > 0 &&
                (Path.GetFileName(legacyBinary) != legacyBinary ||
                !legacyBinary.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("Invalid legacy binary");
            bool hasLegacyShortcut = legacyBinary.Length > 0;
            installed = File.Exists(Path.Combine(installDirectory, binary))
                || hasLegacyShortcut || update;
            // An existing install keeps its folder; the text box becomes read-only and browsing is
            // disabled.
            Element<TextBox>("DirectoryBox").IsReadOnly = installed || uninstall;
            Element<Button>("BrowseButton").IsEnabled = !installed && !uninstall;
            // With a legacy install, the shortcut boxes mirror the legacy flags passed in.
            // Otherwise they default on for a fresh install and off for an existing one.
            Element<CheckBox>("DesktopCheck").IsChecked = hasLegacyShortcut
                ? Option("legacy-desktop", "0") == "1" : !installed;
            Element<CheckBox>("StartMenuCheck").IsChecked = hasLegacyShortcut
                ? Option("legacy-start-menu", "0") == "1" : !installed;
            // Startup is only offered on a fresh install; Start also sends 0 for it when installed
            // is true.
            Element<CheckBox>("StartupCheck").IsChecked = !installed;
            Element<CheckBox>("StartupCheck").Visibility = installed
                ? Visibility.Collapsed : Visibility.Visible;
            Element<ToggleButton>("AdvancedToggle").IsChecked = !installed;
            // Uninstall shows only the data-removal choice, with the advanced area forced open and
            // its toggle hidden.
            if (uninstall)
            {
                Element<ToggleButton>("AdvancedToggle").IsChecked = true;
                Element<ToggleButton>("AdvancedToggle").Visibility = Visibility.Collapsed;
                Element<FrameworkElement>("DirectoryRow").Visibility = Visibility.Collapsed;
                Element<FrameworkElement>("DirectoryLabel").Visibility = Visibility.Collapsed;
                Element<CheckBox>("DesktopCheck").Visibility = Visibility.Collapsed;
                Element<CheckBox>("StartMenuCheck").Visibility = Visibility.Collapsed;
                Element<CheckBox>("StartupCheck").Visibility = Visibility.Collapsed;
                Element<CheckBox>("PurgeCheck").Visibility = Visibility.Visible;
            }
            // Any click on the purge box drops an earlier confirmation, so the two-press sequence
            // starts over.
            Element<CheckBox>("PurgeCheck").Click += delegate
            {
                purgeConfirmed = false;
                Localize();
            };
            Element<Button>("BrowseButton").Click += Browse;
            // The handler is async void. A repeated click while a run is in progress returns at
            // once because Start checks busy.
            Element<Button>("PrimaryButton").Click += async delegate
            {
                await Start();
            };
            Element<Button>("ResultButton").Click += Finish;
            Element<Button>("DetailsButton").Click += CopyDetails;
            Element<Button>("CloseButton").Click += delegate { window.Close(); };
            Element<Button>("MinimizeButton").Click += delegate
            {
                window.WindowState = WindowState.Minimized;
            };
            Element<FrameworkElement>("DragRegion").MouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs e)
            {
                // Checks e.Handled so clicks that another handler already processed do not start a
                // drag.
                if (e.ChangedButton == MouseButton.Left && !e.Handled) window.DragMove();
            };
            // OnClosing cancels the close while busy. This also covers the Escape key and the
            // close button.
            window.Closing += OnClosing;
            window.Closed += delegate { closed = true; };
            window.PreviewKeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    window.Close();
                }
            };
            // Shrinks the window to fit the work area. For example, a 900×600 window on a 1280×500
            // area gives scale min(1, 1.42, 0.83) = 0.83. The content is then scaled and the
            // window becomes 750×500, centred.
            window.Loaded += async delegate
            {
                double scale = Math.Min(1.0, Math.Min(SystemParameters.WorkArea.Width /
                    window.Width, SystemParameters.WorkArea.Height / window.Height));
                if (scale < 1.0)
                {
                    ((FrameworkElement)window.Content).LayoutTransform = new ScaleTransform(scale, scale);
                    // Minimum sizes are cleared first so the reduced width and height are not
                    // clamped back up.
                    window.MinHeight = 0;
                    window.MinWidth = 0;
                    window.Width *= scale;
                    window.Height *= scale;
                    window.Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - window.Width) / 2;
                    window.Top = SystemParameters.WorkArea.Top + (SystemParameters.WorkArea.Height - window.Height) / 2;
                }
                // Update mode starts the engine without waiting for a click.
                if (update)
                    await Start();
                else Element<Button>("PrimaryButton").Focus();
            };
            // An update opens straight on the progress panel without taking focus, and the
            // language is fixed.
            if (update)
            {
                window.ShowActivated = false;
                languages.IsEnabled = false;
                ShowPanel("ProgressPanel");
            }
            Localize();
        }

        /// <summary>
        /// Manifest resource names carry the namespace prefix. A missing resource throws instead of
        /// returning null.
        /// </summary>
        private static Stream Resource(string name)
        {
            Stream stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("PinTime.Setup." + name);
            if (stream == null) throw new InvalidOperationException("Missing setup resource");
            return stream;
        }

        /// <summary>
        /// OnLoad caching reads the whole stream inside EndInit, so the stream can be disposed on
        /// return. Freeze makes the bitmap immutable.
        /// </summary>
        private static BitmapImage LoadImage(string name)
        {
            using (Stream stream = Resource(name))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        private T Element<T>(string name) where T : class
        {
            T element = window.FindName(name) as T;
            if (element == null) throw new InvalidOperationException("Missing setup element: " + name);
            return element;
        }

        private string T(string key) { return Copy.Text(key, language); }

        private void Text(string name, string key)
        {
            Element<TextBlock>(name).Text = T(key);
        }

        /// <summary>
        /// The text is wrapped in a wrapping TextBlock that copies the control's foreground. The
        /// automation name is set separately because the content is now an element, not a string.
        /// </summary>
        private void Content(string name, string key)
        {
            ContentControl control = Element<ContentControl>(name);
            control.Content = new TextBlock
            {
                Text = T(key),
                TextWrapping = TextWrapping.Wrap,
                Foreground = control.Foreground
            };
            AutomationProperties.SetName(control, T(key));
        }

        /// <summary>
        /// Normalises the tag and checks the Traditional Chinese regions first, because the bare
        /// "zh" test would otherwise claim them. For example "zh_TW" becomes "zh-tw" and gives 4,
        /// "zh-Hans-CN" gives 0, and "fr-FR" falls back to 1. The numeric ids match those
        /// NsisLanguageId emits, so a passed-back id maps to the same index.
        /// </summary>
        private static int ResolveLanguageIndex(string locale)
        {
            string tag = (locale ?? "").Trim().ToLowerInvariant().Replace('_', '-');
            if (tag == "1028" || tag.StartsWith("zh-tw", StringComparison.Ordinal) ||
                tag.StartsWith("zh-hk", StringComparison.Ordinal) ||
                tag.StartsWith("zh-mo", StringComparison.Ordinal) ||
                tag.StartsWith("zh-hant", StringComparison.Ordinal))
                return 4;
            if (tag == "2052" || tag.StartsWith("zh", StringComparison.Ordinal)) return 0;
            if (tag == "1041" || tag.StartsWith("ja", StringComparison.Ordinal)) return 2;
            if (tag == "1042" || tag.StartsWith("ko", StringComparison.Ordinal)) return 3;
            return 1;
        }

        /// <summary>
        /// Culture tag for window.Language; any unlisted index falls back to English.
        /// </summary>
        private static string LocaleTag(int lang)
        {
            switch (lang)
            {
                case 0: return "zh-CN";
                case 2: return "ja-JP";
                case 3: return "ko-KR";
                case 4: return "zh-TW";
                default: return "en-US";
            }
        }

        private static string NsisLanguageId(int lang)
        {
            switch (lang)
            {
                case 0: return "2052";
                case 2: return "1041";
                case 3: return "1042";
                case 4: return "1028";
                default: return "1033";
            }
        }

        /// <summary>
        /// The first font suits the selected language and the rest are fallbacks for the other
        /// scripts in the picker.
        /// </summary>
        private static string InstallerFontStack(int lang)
        {
            switch (lang)
            {
                case 0:
                    return "Microsoft YaHei UI, Segoe UI, Yu Gothic UI, Malgun Gothic, Microsoft JhengHei UI";
                case 2:
                    return "Yu Gothic UI, Segoe UI, Microsoft JhengHei UI, Malgun Gothic, Microsoft YaHei UI";
                case 3:
                    return "Malgun Gothic, Segoe UI, Yu Gothic UI, Microsoft JhengHei UI, Microsoft YaHei UI";
                case 4:
                    return "Microsoft JhengHei UI, Segoe UI, Yu Gothic UI, Malgun Gothic, Microsoft YaHei UI";
                default:
                    return "Segoe UI, Microsoft YaHei UI, Yu Gothic UI, Malgun Gothic, Microsoft JhengHei UI";
            }
        }

        /// <summary>
        /// Derives every string from the mode flags, installed, complete, purgeConfirmed,
        /// progressKey, lastError and detailsCopied, so it is safe to call after any change.
        /// </summary>
        private void Localize()
        {
            window.Language = XmlLanguage.GetLanguage(LocaleTag(language));
            window.Resources["InstallerFontFamily"] = new FontFamily(
                InstallerFontStack(language));
            window.Title = T(uninstall ? "uninstallTitle" : update ? "updateWindowTitle" : "windowTitle");
            Text("TitleText", uninstall ? "uninstallTitle" : installed ? "updateTitle" : "welcomeTitle");
            Text("SubtitleText", uninstall ? (purgeConfirmed ? "purgeWarning" : "keepData") : installed ? "updateSubtitle" : "welcomeSubtitle");
            Content("AdvancedToggle", installed ? "existingOptions" : "options");
            Text("DirectoryLabel", "directory");
            Content("BrowseButton", "browse");
            Content("DesktopCheck", "desktop");
            Content("StartMenuCheck", "startMenu");
            Content("StartupCheck", "startup");
            Content("PurgeCheck", "purge");
            // In uninstall mode the button reads as a confirmation after the first press with
            // purge checked.
            Content("PrimaryButton", uninstall ? (purgeConfirmed ? "confirmUninstall" : "uninstall") : installed ? "update" : "install");
            Element<TextBlock>("VersionText").Text = "PinTime · " + Option("version", "0.1.37");
            Text("FooterText", uninstall ? "keepDataFooter" : "footer");
            Text("ProgressTitle", uninstall ? "uninstalling" : update ? "updating" : "installing");
            // A stage key from ReadStatus wins over the mode's default progress text.
            Text("ProgressDetail", progressKey ?? (uninstall ? "uninstallProgress" : update ? (relaunch ? "updateProgressReopen" : "updateProgress") : "installProgress"));
            Text("ResultTitle", complete ? (uninstall ? "removed" : update ? "updated" : "ready") : (update ? "updateFailed" : "failed"));
            // On failure the detail shows lastError, which ShowError sets before it calls
            // Localize.
            Element<TextBlock>("ResultDetail").Text = complete ? T(uninstall ? (IsChecked("PurgeCheck") ? "removedAll" : "removedKeep") : update ? (relaunch ? "updatedReopen" : "updatedDetail") : "readyDetail") : (lastError ?? "");
            // Matches the branches in Finish. Success offers close for uninstall or a relaunching
            // update and open otherwise. Failure offers close for updates and retry for the other
            // modes.
            Content("ResultButton", complete ? (uninstall || (update && relaunch) ? "close" : "open") : (update ? "close" : "retry"));
            Content("DetailsButton", detailsCopied ? "copied" : "copyDetails");
            AutomationProperties.SetName(Element<ComboBox>("LanguagePicker"), T("language"));
            AutomationProperties.SetName(Element<TextBox>("DirectoryBox"), T("directory"));
            AutomationProperties.SetName(Element<Button>("CloseButton"), T("close"));
            AutomationProperties.SetName(Element<Button>("MinimizeButton"), T("minimize"));
            Element<Button>("CloseButton").ToolTip = T("close");
            Element<Button>("MinimizeButton").ToolTip = T("minimize");
        }

        /// <summary>
        /// A three-state box in its indeterminate (null) state counts as unchecked.
        /// </summary>
        private bool IsChecked(string name)
        {
            return Element<CheckBox>(name).IsChecked == true;
        }

        /// <summary>
        /// Shows the Windows Forms folder dialog owned by the WPF window. The picked folder passes
        /// through InstallFolderFor, so the app usually gets its own subfolder.
        /// </summary>
        private void Browse(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = T("directory");
                dialog.SelectedPath = Element<TextBox>("DirectoryBox").Text;
                if (dialog.ShowDialog(new WindowOwner(window)) == System.Windows.Forms.DialogResult.OK)
                    Element<TextBox>("DirectoryBox").Text =
                        InstallFolderFor(dialog.SelectedPath,
                            Option("binary", "PinTimeApp.exe"));
            }
        }

        /// <summary>
        /// Wraps the WPF window's handle so a Windows Forms dialog can use it as its owner.
        /// </summary>
        private sealed class WindowOwner : System.Windows.Forms.IWin32Window
        {
            public IntPtr Handle { get; private set; }

            public WindowOwner(Window owner)
            {
                Handle = new WindowInteropHelper(owner).Handle;
            }
        }
        /// <summary>
        /// Keeps the picked folder if it already has the default name, holds the binary, or is an
        /// existing empty folder that is not a drive root. Otherwise the default name is appended.
        /// For example "D:\\Apps" with other files and "D:\\" both get the default subfolder. Path
        /// or access errors also fall through to appending.
        /// </summary>
        internal static string InstallFolderFor(string picked, string binary)
        {
            string trimmed = picked.TrimEnd(Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar);
            if (string.Equals(Path.GetFileName(trimmed), DefaultAppDirectoryName,
                StringComparison.OrdinalIgnoreCase))
                return picked;
            try
            {
                if (File.Exists(Path.Combine(picked, binary))) return picked;
                // "C:\\" trims to "C:" on both sides, so a drive root compares equal and an empty
                // root still gets a subfolder.
                bool root = string.Equals(trimmed, (Path.GetPathRoot(picked) ?? "")
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase);
                if (!root && Directory.Exists(picked))
                {
                    // Reads only the first entry to decide emptiness without enumerating a large
                    // folder.
                    using (IEnumerator<string> entries = Directory.EnumerateFileSystemEntries(picked).GetEnumerator())
                    {
                        if (!entries.MoveNext()) return picked;
                    }
                }
            }
            catch (ArgumentException) { }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return Path.Combine(picked, DefaultAppDirectoryName);
        }

        /// <summary>
        /// Returns true when the folder holds anything other than known setup leftovers. Missing
        /// folders and enumeration errors count as no foreign files. Start uses it only for fresh
        /// installs.
        /// </summary>
        internal static bool HasForeignFiles(string directory, string binary, string legacyBinary)
        {
            try
            {
                if (!Directory.Exists(directory)) return false;
                foreach (string path in Directory.EnumerateFileSystemEntries(directory))
                {
                    string name = Path.GetFileName(path);
                    if (string.Equals(name, binary, StringComparison.OrdinalIgnoreCase) ||
                        (legacyBinary.Length > 0 && string.Equals(name, legacyBinary,
                            StringComparison.OrdinalIgnoreCase)))
                        continue;
                    // Skips the app's own state and temp files, desktop.ini and the uninstaller.
                    if (string.Equals(name, "boot-state.json", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(name, "boot-state.json.tmp", StringComparison.OrdinalIgnoreCase) ||
                        (name.StartsWith(".boot-state.json.tmp.", StringComparison.OrdinalIgnoreCase)) ||
                        (name.StartsWith(".pintime-probe-", StringComparison.OrdinalIgnoreCase) &&
                            name.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase)) ||
                        string.Equals(name, "desktop.ini", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(name, "uninstall.exe", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (string.Equals(name, "versions", StringComparison.OrdinalIgnoreCase) &&
                        Directory.Exists(path))
                    {
                        foreach (string child in Directory.EnumerateFileSystemEntries(path))
                        {
                            string childName = Path.GetFileName(child);
                            // Each child of "versions" must be a folder that contains the core
                            // executable or carries the staging prefix. A single stray file there
                            // counts as foreign.
                            bool expected = Directory.Exists(child) &&
                                (File.Exists(Path.Combine(child, "PinTimeCore.exe")) ||
                                childName.StartsWith(".staging-", StringComparison.OrdinalIgnoreCase));
                            if (!expected) return true;
                        }
                        continue;
                    }
                    return true;
                }
                return false;
            }
            catch (ArgumentException) { return false; }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>
        /// Matches the app binary, core and legacy binary by process name in this session only;
        /// copies in other sessions are ignored.
        /// </summary>
        private bool AppIsRunning()
        {
            int session = Process.GetCurrentProcess().SessionId;
            foreach (string binary in new [] {
                Option("binary", "PinTimeApp.exe"), "PinTimeCore.exe",
                Option("legacy-binary", "") })
            {
                if (binary.Length == 0) continue;
                foreach (Process process in Process.GetProcessesByName(
                    Path.GetFileNameWithoutExtension(binary)))
                {
                    using (process)
                    {
                        // SessionId can throw for a process that has already exited; such a
                        // process is skipped. Each process is disposed after its check.
                        try { if (process.SessionId == session) return true; }
                        catch (InvalidOperationException) { }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Expects a full path without a trailing separator, as Start produces. It matches a root
        /// itself or anything below it. The default install folder ends in a different name and
        /// does not match, because a separator must follow the root.
        /// </summary>
        private static bool IsProtectedDirectory(string directory)
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            foreach (string root in new [] { Path.Combine(local, "Pintime"), Path.Combine(local, "Pintime_debug"), Path.Combine(local, "Programs", "PinTime") })
            {
                string protectedRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
                if (string.Equals(directory, protectedRoot, StringComparison.OrdinalIgnoreCase) ||
                    directory.StartsWith(protectedRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the checks in order and stops at the first one that fails, with ShowError. Only
        /// after all of them pass does it lock the UI and run the engine.
        /// </summary>
        private async Task Start()
        {
            if (busy) return;
            // With purge checked, the first press only arms the confirmation and changes the text;
            // the second press runs.
            if (uninstall && IsChecked("PurgeCheck") && !purgeConfirmed)
            {
                purgeConfirmed = true;
                Localize();
                return;
            }
            // The directory must be absolute.
            string directory;
            try
            {
                directory = Element<TextBox>("DirectoryBox").Text.Trim();
                if (directory.IndexOfAny(new [] { '"', '\r', '\n' }) >= 0 ||
                    !Path.IsPathRooted(directory)) throw new ArgumentException();
                // GetFullPath normalises the path, and the trailing separator is trimmed so later
                // comparisons and the engine argument use one form. For example "C:\\" becomes
                // "C:", is shorter than 4 characters and equals the root, so it is rejected.
                installDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar);
                if (installDirectory.Length < 4 || string.Equals(installDirectory,
                    Path.GetPathRoot(directory).TrimEnd('\\'),
                    StringComparison.OrdinalIgnoreCase)) throw new ArgumentException();
            }
            catch (Exception ex)
            {
                // Path-format errors become the invalid-directory message with code 87; any other
                // exception is rethrown.
                if (ex is ArgumentException || ex is NotSupportedException ||
                    ex is PathTooLongException)
                {
                    ShowError(T("invalidDirectory"), 87, false);
                    return;
                }
                throw;
            }
            if (!uninstall && IsProtectedDirectory(installDirectory))
            {
                ShowError(T("protectedDirectory"), ProtectedDirectoryExitCode, false);
                return;
            }
            if (!uninstall && !installed && !preview && HasForeignFiles(
                installDirectory, Option("binary", "PinTimeApp.exe"),
                Option("legacy-binary", "")))
            {
                ShowError(T("sharedDirectory"), SharedDirectoryExitCode, false);
                return;
            }

            // busy is held while waiting so clicks and closing are blocked. After the wait the
            // update proceeds even if a copy is still running.
            if (update && !preview)
            {
                busy = true;
                DateTime end = DateTime.UtcNow + UpdateExitWait;
                while (AppIsRunning() && DateTime.UtcNow < end)
                    await Task.Delay(250);
                busy = false;
            }
            else if (!preview && AppIsRunning())
            {
                ShowError(T("closeApp"), 1618, false);
                return;
            }
            if (!uninstall && !preview)
            {
                // The returned key is both the message key and the choice of code: "noWriteAccess"
                // gives 5 and anything else gives 87. During an update the generic files message
                // is shown instead.
                string blocked = CheckWritable(installDirectory);
                if (blocked != null)
                {
                    ShowError(T(update ? "filesFailed" : blocked),
                        blocked == "noWriteAccess" ? 5 : 87, false);
                    return;
                }
            }

            // From here the run is committed: the progress key is reset and the language picker
            // and close button are locked until the result is known.
            busy = true;
            progressKey = null;
            Element<ComboBox>("LanguagePicker").IsEnabled = false;
            Element<Button>("CloseButton").IsEnabled = false;
            Localize();
            ShowPanel("ProgressPanel");

            // If the log cannot be created, the engine gets no status path and ReadStatus does
            // nothing. In the argument line below, the directory goes last and unquoted, which is
            // why Start rejected quotes and line breaks. Startup is requested only on a fresh
            // install and purge only after confirmation.
            statusReady = BeginStatus();
            // The bootstrapper only hands validated GUI state to the embedded engine.
            string arguments = " /S /NS" + (update ? " /UPDATE" : "") +
                " /PINTIME_BACKEND /PINTIME_LANG=" + NsisLanguageId(language) +
                " /PINTIME_DESKTOP=" + (IsChecked("DesktopCheck") ? "1" : "0") +
                " /PINTIME_STARTMENU=" + (IsChecked("StartMenuCheck") ? "1" : "0") +
                " /PINTIME_STARTUP=" + ((!installed && IsChecked("StartupCheck")) ? "1" : "0") +
                " /PINTIME_PURGE=" + ((uninstall && IsChecked("PurgeCheck") && purgeConfirmed) ? "1" : "0") +
                (uninstall ? " _?=" : " /D=") + installDirectory;

            // DispatcherTimer ticks on the UI thread, so ReadStatus can update text directly.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(400);
            timer.Tick += delegate
            {
                ReadStatus();
            };
            timer.Start();
            int result;
            try
            {
                if (preview)
                {
                    // Preview mode simulates a run, taking its result from the preview-result
                    // option.
                    await Task.Delay(1700);
                    result = int.Parse(Option("preview-result", "0"),
                        CultureInfo.InvariantCulture);
                }
                else
                {
                    var backendStart = new ProcessStartInfo(Option("engine", ""), arguments);
                    backendStart.UseShellExecute = false;
                    backendStart.CreateNoWindow = true;
                    // The log path reaches the engine through an environment variable, which
                    // requires UseShellExecute to be false as set above.
                    if (statusReady) backendStart.EnvironmentVariables["PINTIME_SETUP_STATUS"] = statusPath;
                    // Set before the process starts, so a crash from this point makes Main return
                    // 1603.
                    backendStarted = true;
                    // The blocking wait runs on a pool thread so the UI keeps updating. A null
                    // process from Start counts as 1603.
                    result = await Task.Run(new Func<int>(delegate
                    {
                        using (Process process = Process.Start(backendStart))
                        {
                            if (process == null) return 1603;
                            process.WaitForExit();
                            return process.ExitCode;
                        }
                    }));
                }
            }
            catch (System.ComponentModel.Win32Exception) { result = 1603; }
            catch (IOException) { result = 1603; }
            // One last read after the timer stops picks up the engine's final lines before the
            // result is judged.
            timer.Stop();
            ReadStatus();
            // A reported success still fails if the binary is absent, or if boot-state.json exists
            // and the core for this version is missing. For example, version "1.2.0" requires
            // versions\\1.2.0\\PinTimeCore.exe.
            if (result == 0 && !uninstall && !preview)
            {
                bool binaryMissing = !File.Exists(Path.Combine(installDirectory,
                    Option("binary", "PinTimeApp.exe")));
                string version = Option("version", "");
                bool coreMissing = File.Exists(Path.Combine(installDirectory, "boot-state.json")) &&
                    !string.IsNullOrEmpty(version) &&
                    !File.Exists(Path.Combine(installDirectory, "versions",
                        version, "PinTimeCore.exe"));
                if (binaryMissing || coreMissing)
                {
                    AppendStatus("fail binary-missing");
                    result = MissingBinaryExitCode;
                }
            }
            // The result line is appended last, so the copied details end with the final code.
            AppendStatus("result " + result.ToString(CultureInfo.InvariantCulture));
            busy = false;
            Element<Button>("CloseButton").IsEnabled = true;
            if (result == 0)
            {
                complete = true;
                exitCode = 0;
                Element<Button>("DetailsButton").Visibility = Visibility.Collapsed;
                Localize();
                ShowPanel("ResultPanel");
                // An update then reopens the app or closes the window on its own.
                if (update) await FinishUpdate();
            }
            else ShowError(FailureMessage(result), result, true);
        }

        /// <summary>
        /// Setup-specific codes map straight to their messages. The WebView2 code picks a message
        /// from the status lines. Other codes go through the cause chain in order, so a low disk
        /// wins over a failed files stage. The number is appended, for example "... (1603)".
        /// </summary>
        private string FailureMessage(int result)
        {
            if (result == ProtectedDirectoryExitCode) return T("protectedDirectory");
            if (result == SharedDirectoryExitCode) return T("sharedDirectory");
            if (result == FilesBusyExitCode) return T("filesBusy");
            if (result == MissingBinaryExitCode) return T("binaryMissing");
            if (result == WebView2ExitCode)
                return T(HasStatus("webview2 download-failed") ||
                    HasStatus("webview2 verify-failed") ? "webview2Download" :
                    HasStatus("webview2 install-failed") ? "webview2Install" :
                    "webview2Error");
            string cause = (result == 1638) ? "downgrade" :
                (result == 1618) ? "closeApp" :
                (!uninstall && LowDisk()) ? "diskFull" :
                (!uninstall && LastStage() == "files") ? "filesFailed" :
                (uninstall ? "installError" : update ? "updateError" : "installFailed");
            return T(cause) + " (" + result.ToString(CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Creates the folder, then creates and removes a uniquely named probe file. CreateNew plus
        /// DeleteOnClose deletes the probe when the stream closes. The result is null when writing
        /// works, or a message key that Start also uses to pick the exit code.
        /// </summary>
        private static string CheckWritable(string directory)
        {
            try
            {
                Directory.CreateDirectory(directory);
                string probe = Path.Combine(directory,
                    ".pintime-setup-" + Guid.NewGuid().ToString("N") + ".tmp");
                using (FileStream stream = new FileStream(probe, FileMode.CreateNew,
                    FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose)) { }
                return null;
            }
            catch (UnauthorizedAccessException) { return "noWriteAccess"; }
            catch (System.Security.SecurityException) { return "noWriteAccess"; }
            catch (DirectoryNotFoundException) { return "invalidDirectory"; }
            catch (PathTooLongException) { return "invalidDirectory"; }
            catch (NotSupportedException) { return "invalidDirectory"; }
            catch (IOException) { return null; }
        }

        /// <summary>
        /// Only used to choose a failure message; a drive that is not ready, or an error, counts as
        /// not low.
        /// </summary>
        private bool LowDisk()
        {
            try
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(installDirectory));
                return drive.IsReady && drive.AvailableFreeSpace < LowDiskBytes;
            }
            catch (ArgumentException) { return false; }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>
        /// Starts a fresh log with a mode line and a Windows version line. It returns whether the
        /// file could be written, which decides if the engine receives the path.
        /// </summary>
        private bool BeginStatus()
        {
            status = new List<string> { "setup " + (uninstall ? "uninstall" :
                update ? "update" : installed ? "reinstall" : "install") + " " +
                Option("version", ""), "windows " + Environment.OSVersion.Version.ToString() };
            try
            {
                File.WriteAllText(statusPath, String.Join("\r\n", status) + "\r\n",
                    Encoding.ASCII);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>
        /// The line is added in memory first, so the copied details include it even when the file
        /// write fails.
        /// </summary>
        private void AppendStatus(string line)
        {
            status.Add(line);
            try { File.AppendAllText(statusPath, line + "\r\n", Encoding.ASCII); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Opens with read, write and delete sharing so the file can be read while the engine holds
        /// it, and skips blank lines. A file with fewer lines than the memory copy is ignored. The
        /// progress text changes only while busy and only when the stage key differs.
        /// </summary>
        private void ReadStatus()
        {
            if (!statusReady) return;
            List<string> parsed = new List<string>();
            try
            {
                using (FileStream file = new FileStream(statusPath, FileMode.Open,
                    FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader reader = new StreamReader(file, Encoding.ASCII))
                {
                    string row;
                    while ((row = reader.ReadLine()) != null)
                        if (row.Length > 0) parsed.Add(row);
                }
            }
            catch (IOException) { return; }
            catch (UnauthorizedAccessException) { return; }
            if (parsed.Count < status.Count) return;
            status = parsed;
            string next = StageCopy(LastStage());
            if (busy && next != null && next != progressKey)
            {
                progressKey = next;
                Text("ProgressDetail", next);
            }
        }

        /// <summary>
        /// Returns the text after the last "stage " line. For example "stage files" gives "files",
        /// which StageCopy maps to "stageFiles". With no stage line it returns "".
        /// </summary>
        private string LastStage()
        {
            for (int i = status.Count - 1; i >= 0; i--)
                if (status[i].StartsWith("stage ", StringComparison.Ordinal))
                    return status[i].Substring(6);
            return "";
        }

        private bool HasStatus(string prefix)
        {
            foreach (string row in status)
                if (row.StartsWith(prefix, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>
        /// Unknown stages return null, which leaves the current progress text unchanged.
        /// </summary>
        private static string StageCopy(string stage)
        {
            switch (stage)
            {
                case "webview2-download":
                case "webview2-microsoft": return "stageWebView2Download";
                case "webview2-install": return "stageWebView2Install";
                case "files": return "stageFiles";
                case "finish": return "stageFinish";
                default: return null;
            }
        }

        /// <summary>
        /// Clipboard.SetText can throw ExternalException when the clipboard cannot be opened. The
        /// button then keeps or returns to its copy label.
        /// </summary>
        private void CopyDetails(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(string.Join("\r\n", status) + "\r\n");
                detailsCopied = true;
            }
            catch (ExternalException)
            {
                detailsCopied = false;
            }
            Localize();
        }

        /// <summary>
        /// Starts through the shell with the file's own folder as the working directory; a start
        /// failure returns false instead of throwing.
        /// </summary>
        private static bool Launch(string path, string arguments)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path, arguments)
                {
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetDirectoryName(path)
                });
                return true;
            }
            catch (System.ComponentModel.Win32Exception) { return false; }
        }

        /// <summary>
        /// Tries the current binary first, then the legacy folder and binary, but only when both
        /// are given and the folder is absolute.
        /// </summary>
        private bool LaunchExisting()
        {
            string path = Path.Combine(installDirectory, Option("binary", "PinTimeApp.exe"));
            if (File.Exists(path)) return Launch(path, "");
            string legacyDir = Option("legacy-dir", "");
            string legacyBinary = Option("legacy-binary", "");
            if (legacyDir.Length == 0 || legacyBinary.Length == 0 ||
                !Path.IsPathRooted(legacyDir)) return false;
            string legacyPath = Path.Combine(legacyDir, legacyBinary);
            return File.Exists(legacyPath) && Launch(legacyPath, "");
        }

        /// <summary>
        /// A relaunching update opens the app and closes after 900 ms; otherwise the result stays
        /// visible for 4 s. If the launch fails, the window stays open with the open-failed text.
        /// The closed check avoids closing a window the user already closed.
        /// </summary>
        private async Task FinishUpdate()
        {
            if (relaunch)
            {
                if (!preview && !Launch(Path.Combine(installDirectory, Option("binary", "PinTimeApp.exe")), relaunchArgs))
                {
                    Element<TextBlock>("ResultDetail").Text = T("openFailed");
                    return;
                }
                await Task.Delay(900);
            }
            else
            {
                await Task.Delay(4000);
            }
            if (!closed) window.Close();
        }

        private void ShowPanel(string name)
        {
            foreach (string panel in new [] { "WelcomePanel", "ProgressPanel", "ResultPanel" })
                Element<FrameworkElement>(panel).Visibility = panel == name ? Visibility.Visible : Visibility.Collapsed;
            // Focus moves to the result button so keyboard users land on the next action.
            if (name == "ResultPanel") Element<Button>("ResultButton").Focus();
        }

        /// <summary>
        /// Records the failure code as the process exit code. For a relaunching update it tries
        /// once, guarded by reopened, to reopen the existing app and notes that in the message.
        /// </summary>
        private void ShowError(string message, int code, bool details)
        {
            lastError = message;
            exitCode = code;
            complete = false;
            detailsCopied = false;
            if (update && relaunch && !preview && !reopened && LaunchExisting())
            {
                reopened = true;
                lastError += "\n" + T("reopened");
            }
            Element<ComboBox>("LanguagePicker").IsEnabled = false;
            Element<Button>("DetailsButton").Visibility = details ? Visibility.Visible : Visibility.Collapsed;
            Localize();
            // Switches the result icon to a warning style; Finish restores the check style when
            // returning to the welcome panel.
            Element<TextBlock>("ResultIcon").Text = "!";
            Element<TextBlock>("ResultIcon").Foreground = new SolidColorBrush(Color.FromRgb(168, 88, 33));
            Element<Border>("ResultIconSurface").Background = new SolidColorBrush(Color.FromRgb(255, 241, 222));
            ShowPanel("ResultPanel");
        }

        /// <summary>
        /// After a non-update failure, returns to the welcome panel for another try. After success,
        /// it opens the installed app unless the mode is uninstall, preview or a relaunching
        /// update, and keeps the window open if opening fails. In the other cases it closes.
        /// </summary>
        private void Finish(object sender, RoutedEventArgs e)
        {
            if (!complete && !update)
            {
                // A failed or cancelled attempt returns to the installer
                // rather than trying to resume or repair automatically.
                Element<ComboBox>("LanguagePicker").IsEnabled = true;
                Element<Button>("DetailsButton").Visibility = Visibility.Collapsed;
                Element<TextBlock>("ResultIcon").Text = "✓";
                Element<TextBlock>("ResultIcon").Foreground = new SolidColorBrush(Color.FromRgb(21, 149, 111));
                Element<Border>("ResultIconSurface").Background = new SolidColorBrush(Color.FromRgb(231, 248, 242));
                ShowPanel("WelcomePanel");
                Element<Button>("PrimaryButton").Focus();
            }
            else if (complete && !uninstall && !preview && !(update && relaunch) &&
                !Launch(Path.Combine(installDirectory, Option("binary", "PinTimeApp.exe")), ""))
            {
                Element<TextBlock>("ResultDetail").Text = T("openFailed");
            }
            else window.Close();
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window alive while the engine runs, and the progress text
            // explains why it did not close.
            if (busy)
            {
                e.Cancel = true;
                Text("ProgressDetail", "waitClose");
            }
        }
    }
}
