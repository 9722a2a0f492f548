/*
 * Runs the install wizard's final stage and reports it on screen. StartInstallation picks one of
 * two sequences from the config. The first downloads the deployment tool, writes a configuration
 * XML and runs setup with it. The second downloads an ISO, mounts it, runs its setup, dismounts it
 * and, if a key was given, installs and activates that key. Both sequences move the same three
 * step rows through active, done or error states and end in ShowDone, which reveals the result
 * panel, the launch buttons and, when no key was given, the activation card.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanraVio.Models;
using LanraVio.Services;

namespace LanraVio.Pages
{
    public partial class ProgressPage : Page
    {
        /// <summary>
        /// Host window, used to show its close button and to ask for a product key from the
        /// activation card.
        /// </summary>
        private readonly MainWindow _main;
        /// <summary>
        /// Choices gathered by the earlier wizard pages, only read here. They decide the install
        /// path, the generated XML, the key step and which launch buttons appear.
        /// </summary>
        private readonly InstallConfig _config;

        public ProgressPage(MainWindow main, InstallConfig config)
        {
            InitializeComponent();
            _main = main;
            _config = config;
        }

        /// <summary>
        /// This is async void, so no caller can await it or see its failures. The catch turns any
        /// exception from either sequence into a log line and a failure result.
        /// </summary>
        public async void StartInstallation()
        {
            try
            {
                if (_config.IsMsiInstall)
                {
                    await StartMsiInstallation();
                    return;
                }

                await StartOdtInstallation();
            }
            catch (Exception ex)
            {
                AppendLog($"HIBA: {ex.Message}");
                ShowDone(false, "Váratlan hiba történt.");
            }
        }

        /// <summary>
        /// Each step stops at its first failure. For example, a failed download marks step 1 as
        /// errored and never writes the XML or runs setup.
        /// </summary>
        private async Task StartOdtInstallation()
        {
            SetStepActive(Step1Icon, Step1Text);
            AppendLog("ODT letöltése indul...");
            var downloader = new OdtDownloader();
            // Wrapped in Dispatcher.Invoke so the log update runs on the UI thread on whatever
            // thread the event is raised.
            downloader.StatusChanged += msg => Dispatcher.Invoke(() => AppendLog(msg));

            if (!await downloader.DownloadAndExtractAsync())
            {
                SetStepError(Step1Icon, Step1Text);
                ShowDone(false, "Az ODT letöltése sikertelen.");
                return;
            }
            SetStepDone(Step1Icon, Step1Text);

            SetStepActive(Step2Icon, Step2Text);
            AppendLog("Konfigurációs XML generálása...");
            var xml = OdtXmlGenerator.Generate(_config);
            // The XML goes into the tool's own extraction folder, replacing any earlier
            // configuration.xml, and the same path is handed to setup below.
            var xmlPath = Path.Combine(downloader.OdtFolder, "configuration.xml");
            File.WriteAllText(xmlPath, xml);
            AppendLog($"XML mentve: {xmlPath}");
            SetStepDone(Step2Icon, Step2Text);

            SetStepActive(Step3Icon, Step3Text);
            AppendLog("Office telepítés indítása...");
            AppendLog($"setup.exe /configure \"{xmlPath}\"");
            int exitCode = await downloader.RunSetupAsync(xmlPath,
                msg => Dispatcher.Invoke(() => AppendLog(msg)));

            // Exit code 0 counts as success; any other value is shown verbatim in the failure
            // message.
            if (exitCode == 0)
            {
                SetStepDone(Step3Icon, Step3Text);
                ShowDone(true, "Az Office sikeresen települt!");
            }
            else
            {
                SetStepError(Step3Icon, Step3Text);
                ShowDone(false, $"A telepítés hibakóddal fejeződött be: {exitCode}");
            }
        }

        private async Task StartMsiInstallation()
        {
            // A null or empty URL means no ISO is known for the chosen architecture, so the run
            // ends before any step row is touched.
            var isoUrl = _config.GetIsoUrl();
            if (string.IsNullOrEmpty(isoUrl))
            {
                ShowDone(false, "Nincs elérhető ISO a kiválasztott architektúrához.");
                return;
            }

            // Both paths share the three step rows, so their labels are rewritten here for
            // download, mount and setup.
            Dispatcher.Invoke(() =>
            {
                Step1Text.Text = "Telepítő ISO letöltése...";
                Step2Text.Text = "ISO csatolása...";
                Step3Text.Text = "Office 2016 telepítése...";
            });

            var installer = new MsiInstaller();
            installer.StatusChanged += msg => Dispatcher.Invoke(() => AppendLog(msg));
            // Progress is shown in megabytes. For example, received 52,428,800 and total
            // 209,715,200 bytes show 50 MB / 200 MB (25%) and set the bar to 25. A total of zero
            // or less means the size is unknown, so only the received amount appears and the bar
            // mode is left as it is.
            installer.DownloadProgress += (received, total) =>
            {
                Dispatcher.Invoke(() =>
                {
                    var recMb = received / 1024 / 1024;
                    if (total > 0)
                    {
                        var totalMb = total / 1024 / 1024;
                        var pct = (int)(received * 100 / total);
                        DownloadInfo.Text = $"{recMb} MB / {totalMb} MB ({pct}%)";
                        MainProgress.IsIndeterminate = false;
                        MainProgress.Value = pct;
                    }
                    else
                    {
                        DownloadInfo.Text = $"{recMb} MB letöltve...";
                    }
                    DownloadInfo.Visibility = Visibility.Visible;
                });
            };

            SetStepActive(Step1Icon, Step1Text);
            AppendLog("ISO letöltése indul...");

            if (!await installer.DownloadIsoAsync(isoUrl))
            {
                SetStepError(Step1Icon, Step1Text);
                ShowDone(false, "Az ISO letöltése sikertelen.");
                return;
            }
            SetStepDone(Step1Icon, Step1Text);
            // Once the download ends, the byte counter is hidden and the bar goes back to
            // indeterminate, since mount and setup report no progress.
            Dispatcher.Invoke(() =>
            {
                DownloadInfo.Visibility = Visibility.Collapsed;
                MainProgress.IsIndeterminate = true;
            });

            SetStepActive(Step2Icon, Step2Text);
            if (!await installer.MountIsoAsync())
            {
                SetStepError(Step2Icon, Step2Text);
                ShowDone(false, "Az ISO csatolása sikertelen.");
                return;
            }
            SetStepDone(Step2Icon, Step2Text);

            SetStepActive(Step3Icon, Step3Text);
            var exitCode = await installer.RunSetupAsync(
                msg => Dispatcher.Invoke(() => AppendLog(msg)));

            // Dismount runs before the exit code is checked, so the ISO is released after both
            // success and failure.
            await installer.DismountIsoAsync();

            if (exitCode == 0)
            {
                SetStepDone(Step3Icon, Step3Text);

                // The key step runs only with a key and never changes the success result, because
                // its install and activation outputs are only logged.
                if (!string.IsNullOrEmpty(_config.ProductKey))
                {
                    AppendLog("Termékkulcs telepítése...");
                    var licMgr = new LicenseManager();
                    if (licMgr.FindOspp())
                    {
                        var result = await licMgr.InstallKeyAsync(_config.ProductKey);
                        AppendLog(result);

                        AppendLog("Aktiválás...");
                        var actResult = await licMgr.ActivateAsync();
                        AppendLog(actResult);
                    }
                    else
                    {
                        AppendLog("Az ospp.vbs nem található — a kulcsot később a Licenc-kezelésben adhatja meg.");
                    }
                }

                ShowDone(true, "Az Office 2016 sikeresen települt!");
            }
            else
            {
                SetStepError(Step3Icon, Step3Text);
                ShowDone(false, $"A telepítés hibakóddal fejeződött be: {exitCode}");
            }
        }

        /// <summary>
        /// Writes straight to LogText, so it must run on the UI thread; callbacks from other
        /// threads reach it through Dispatcher.Invoke. Each line gets an HH:mm:ss time stamp, and
        /// the box scrolls to the newest line.
        /// </summary>
        private void AppendLog(string text)
        {
            LogText.Text += $"{DateTime.Now:HH:mm:ss}  {text}\n";
            LogText.ScrollToEnd();
        }

        /// <summary>
        /// The step-row methods look up theme brushes by key, and FindResource throws if a key is
        /// missing. Each method goes through Dispatcher.Invoke, so it can be called from any
        /// thread.
        /// </summary>
        private void SetStepActive(TextBlock icon, TextBlock text)
        {
            Dispatcher.Invoke(() =>
            {
                icon.Text = "\uE72A";
                icon.Foreground = (System.Windows.Media.Brush)FindResource("AccentBrush");
                text.Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush");
                text.FontWeight = FontWeights.SemiBold;
            });
        }

        /// <summary>
        /// Marks a finished step and drops the bold weight set by SetStepActive.
        /// </summary>
        private void SetStepDone(TextBlock icon, TextBlock text)
        {
            Dispatcher.Invoke(() =>
            {
                icon.Text = "\uE73E";
                icon.Foreground = (System.Windows.Media.Brush)FindResource("SuccessBrush");
                text.Foreground = (System.Windows.Media.Brush)FindResource("SuccessBrush");
                text.FontWeight = FontWeights.Normal;
            });
        }

        /// <summary>
        /// Marks a failed step and drops the bold weight set by SetStepActive.
        /// </summary>
        private void SetStepError(TextBlock icon, TextBlock text)
        {
            Dispatcher.Invoke(() =>
            {
                icon.Text = "\uE711";
                icon.Foreground = (System.Windows.Media.Brush)FindResource("ErrorBrush");
                text.Foreground = (System.Windows.Media.Brush)FindResource("ErrorBrush");
                text.FontWeight = FontWeights.Normal;
            });
        }

        /// <summary>
        /// Ends either sequence. It stops the bar at full, sets the title, icon and message, and
        /// lets the host window offer closing. On success it also offers activation when no key was
        /// entered and lists launch buttons for the apps that were not excluded.
        /// </summary>
        private void ShowDone(bool success, string message)
        {
            Dispatcher.Invoke(() =>
            {
                MainProgress.IsIndeterminate = false;
                MainProgress.Value = 100;
                TitleText.Text = success ? "Telepítés befejezve" : "Telepítés sikertelen";

                DoneIcon.Text = success ? "\uE73E" : "\uE711";
                DoneIcon.Foreground = success
                    ? (System.Windows.Media.Brush)FindResource("SuccessBrush")
                    : (System.Windows.Media.Brush)FindResource("ErrorBrush");
                DoneText.Text = message;
                // The message takes the icon's success or error brush so both match.
                DoneText.Foreground = DoneIcon.Foreground;
                DonePanel.Visibility = Visibility.Visible;

                if (success)
                {
                    if (string.IsNullOrEmpty(_config.ProductKey))
                    {
                        ActivateCard.Visibility = Visibility.Visible;
                    }
                    BuildLaunchButtons();
                    LaunchCard.Visibility = Visibility.Visible;
                }

                _main.ShowCloseButton();
            });
        }

        /// <summary>
        /// Clears the panel first, so repeated calls do not stack duplicate buttons. Each button
        /// carries its executable name in Tag for LaunchApp_Click.
        /// </summary>
        private void BuildLaunchButtons()
        {
            LaunchButtons.Children.Clear();
            var apps = new[] {
                ("Word", "WINWORD.EXE"), ("Excel", "EXCEL.EXE"),
                ("PowerPoint", "POWERPNT.EXE"), ("Outlook", "OUTLOOK.EXE")
            };
            foreach (var (name, exe) in apps)
            {
                // The display name is also the app's ExcludedApps identifier.
                if (_config.ExcludedApps.Contains(name))
                    continue;

                var btn = new Button
                {
                    Content = name,
                    Style = (Style)FindResource("SecondaryButton"),
                    Padding = new Thickness(18, 8, 18, 8),
                    FontSize = 13,
                    Margin = new Thickness(0, 0, 8, 0),
                    Tag = exe
                };
                btn.Click += LaunchApp_Click;
                LaunchButtons.Children.Add(btn);
            }
        }

        /// <summary>
        /// Tries the known install folders in order and starts the first file that exists. If none
        /// exists, it starts the bare executable name and leaves resolving it to Process.Start. Any
        /// failure only logs the name.
        /// </summary>
        private void LaunchApp_Click(object sender, RoutedEventArgs e)
        {
            var exe = (string)((Button)sender).Tag;
            try
            {
                var paths = new[]
                {
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                        "Microsoft Office", "root", "Office16", exe),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                        "Microsoft Office", "root", "Office16", exe),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                        "Microsoft Office", "Office16", exe),
                };
                foreach (var p in paths)
                {
                    if (File.Exists(p))
                    {
                        System.Diagnostics.Process.Start(p);
                        return;
                    }
                }
                System.Diagnostics.Process.Start(exe);
            }
            catch
            {
                AppendLog($"Nem sikerült elindítani: {exe}");
            }
        }

        /// <summary>
        /// Lets the user enter a key after a keyless install. The button is disabled while the
        /// script runs and re-enabled on every outcome except a recognised success, so the user can
        /// retry.
        /// </summary>
        private async void BtnActivateNow_Click(object sender, RoutedEventArgs e)
        {
            var key = await _main.AskProductKeyAsync();
            // A cancelled or empty entry leaves the page unchanged.
            if (string.IsNullOrEmpty(key))
                return;

            BtnActivateNow.IsEnabled = false;
            BtnActivateNow.Content = "Aktiválás...";

            var licMgr = new LicenseManager();
            if (!licMgr.FindOspp())
            {
                AppendLog("Az ospp.vbs nem található.");
                BtnActivateNow.IsEnabled = true;
                BtnActivateNow.Content = "Aktiválás";
                return;
            }

            AppendLog("Termékkulcs telepítése...");
            var installResult = await licMgr.InstallKeyAsync(key);
            AppendLog(installResult);

            AppendLog("Aktiválás...");
            var actResult = await licMgr.ActivateAsync();
            AppendLog(actResult);

            // Success is recognised from the script output text in English or Hungarian; any other
            // wording, "unsuccessful" too, leaves the button enabled for a retry.
            if ((actResult.Contains("successful") && !actResult.Contains("unsuccessful")) || actResult.Contains("sikeres"))
            {
                BtnActivateNow.Content = "Aktiválva ✓";
                AppendLog("Az Office sikeresen aktiválva!");
            }
            else
            {
                BtnActivateNow.IsEnabled = true;
                BtnActivateNow.Content = "Aktiválás";
                AppendLog("Az aktiválás eredményét ellenőrizze a kimenetben.");
            }
        }
    }
}
