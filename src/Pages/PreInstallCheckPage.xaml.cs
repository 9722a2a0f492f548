/*
 * Lists the Office installations that OfficeDetector finds as pre-checked boxes and, if the user
 * asks, removes the checked ones before handing control to the main window's install step. Removal
 * runs in a fixed order. MSI products go first, one at a time through msiexec. Click-to-Run
 * products follow, all together, through a downloaded ODT setup.exe and a generated remove XML. An
 * optional license-key cleanup comes last. Runner output is sent to the UI thread and added to a
 * timestamped log. Every path ends in ProceedToInstall except a failed ODT download, which
 * re-enables the buttons and stays on the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanraVio.Services;
using LanraVio.Models;

namespace LanraVio.Pages
{
    public partial class PreInstallCheckPage : Page
    {
        private readonly MainWindow _main;
        /// <summary>
        /// Replaced on every detection. The removal handler reads the InstalledOffice objects back
        /// from the checkbox Tags, not from this list.
        /// </summary>
        private List<InstalledOffice> _detected;

        public PreInstallCheckPage(MainWindow main)
        {
            InitializeComponent();
            _main = main;
            // Detection runs on every Loaded event. DetectOffice clears the panel first, so
            // repeated loads rebuild the list instead of adding duplicate boxes.
            Loaded += (s, e) => DetectOffice();
        }

        private void DetectOffice()
        {
            _detected = OfficeDetector.Detect();

            OfficeListPanel.Children.Clear();

            // With nothing found, the removal controls are hidden and the skip button is
            // relabelled as the only way forward.
            if (_detected.Count == 0)
            {
                SubtitleText.Text = "Nincs korábbi Office telepítés a gépen.";
                NoOfficeCard.Visibility = Visibility.Visible;
                BtnRemove.Visibility = Visibility.Collapsed;
                LicenseCleanupPanel.Visibility = Visibility.Collapsed;
                BtnSkip.Content = "Tovább a telepítéshez →";
                return;
            }

            SubtitleText.Text = "A számítógépen talált Office telepítések. Az új Office telepítése előtt ajánlott eltávolítani.";
            BtnRemove.Visibility = Visibility.Visible;
            LicenseCleanupPanel.Visibility = Visibility.Visible;

            foreach (var office in _detected)
            {
                // Tag carries the InstalledOffice so the removal handler can recover it. The
                // version suffix is left out when Version is null or empty.
                var cb = new CheckBox
                {
                    Content = $"{office.DisplayName}{(string.IsNullOrEmpty(office.Version) ? "" : $"  ({office.Version})")}",
                    IsChecked = true,
                    Style = (Style)FindResource("FluentCheckBox"),
                    Tag = office,
                    Margin = new Thickness(0, 4, 0, 4),
                    FontSize = 14
                };
                OfficeListPanel.Children.Add(cb);
            }
        }

        private void BtnSkip_Click(object sender, RoutedEventArgs e)
        {
            _main.ProceedToInstall();
        }

        private async void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            bool confirm = await _main.ConfirmAsync(
                "Office eltávolítás",
                "Biztosan el szeretné távolítani a kiválasztott Office telepítéseket az új verzió telepítése előtt?",
                "Eltávolítás", "Mégse", DialogType.Warning);
            // Declining the confirmation leaves the page exactly as it was.
            if (!confirm) return;

            // Both buttons stay disabled for the whole run. Only the ODT-download failure path
            // turns them back on.
            BtnRemove.IsEnabled = false;
            BtnSkip.IsEnabled = false;
            LogPanel.Visibility = Visibility.Visible;

            try
            {
                // Click-to-Run codes are collected for a single ODT run after the loop. MSI
                // entries are removed inside the loop, so they always finish before any
                // Click-to-Run removal starts.
                var c2rProducts = new List<string>();

                foreach (var child in OfficeListPanel.Children)
                {
                    if (child is CheckBox cb && cb.IsChecked == true)
                    {
                        var office = (InstalledOffice)cb.Tag;
                        // A non-Click-to-Run entry whose ProductCode is empty or not a GUID falls
                        // through both branches and is skipped without a log line.
                        if (office.IsClickToRun)
                        {
                            c2rProducts.Add(office.ProductCode);
                        }
                        else if (!string.IsNullOrEmpty(office.ProductCode) && Guid.TryParse(office.ProductCode, out _))
                        {
                            // MSI-based Office
                            AppendLog($"MSI eltávolítás: {office.DisplayName}");
                            var runner = new ProcessRunner();
                            // Output goes through Dispatcher.Invoke because AppendLog writes to
                            // the LogText control.
                            runner.OutputReceived += (msg) => Dispatcher.Invoke(() => AppendLog(msg));
                            // /x uninstalls the product code and /qb shows basic UI. A non-zero
                            // exit code is only logged, and the loop continues with the next box.
                            int rc = await runner.RunAsync("msiexec", $"/x {office.ProductCode} /qb", redirectOutput: true);
                            AppendLog($"MSI exit code: {rc}");
                        }
                    }
                }

                if (c2rProducts.Count > 0)
                {
                    AppendLog($"Click-to-Run termékek eltávolítása: {string.Join(", ", c2rProducts)}");

                    var downloader = new OdtDownloader();
                    downloader.StatusChanged += msg => Dispatcher.Invoke(() => AppendLog(msg));

                    // A failed download returns before license cleanup and before
                    // ProceedToInstall, leaving the user on this page.
                    if (!await downloader.DownloadAndExtractAsync())
                    {
                        AppendLog("HIBA: Az ODT letöltése sikertelen.");
                        BtnRemove.IsEnabled = true;
                        BtnSkip.IsEnabled = true;
                        return;
                    }

                    var xml = OdtXmlGenerator.GenerateRemoveProducts(c2rProducts.ToArray());
                    // The file is written into the ODT folder and replaces any remove.xml left
                    // from an earlier run.
                    string xmlPath = Path.Combine(downloader.OdtFolder, "remove.xml");
                    File.WriteAllText(xmlPath, xml);
                    AppendLog($"Futtatás: setup.exe /configure remove.xml");
                    AppendLog("Ez eltarthat néhány percig...");

                    int exitCode = await downloader.RunRemoveAsync(xmlPath, msg =>
                        Dispatcher.Invoke(() => AppendLog(msg)));

                    AppendLog($"setup.exe exit code: {exitCode}");
                    // A failed setup.exe exit code is only reported. Flow still continues to
                    // license cleanup and then to installation.
                    AppendLog(exitCode == 0
                        ? "Office sikeresen eltávolítva."
                        : $"FIGYELEM: Az eltávolítás nem sikerült (kód: {exitCode})");
                }

                // License cleanup
                if (CbCleanLicense.IsChecked == true)
                {
                    AppendLog("Licenc-adatbázis tisztítása...");
                    var lm = new LicenseManager();
                    if (lm.FindOspp())
                    {
                        AppendLog(await lm.RemoveAllKeysAsync());
                    }
                    else
                    {
                        AppendLog("Az ospp.vbs nem található — licenc-tisztítás kihagyva.");
                    }
                }

                AppendLog("Kész. Továbblépés az új Office telepítéséhez...");
            }
            catch (Exception ex)
            {
                // An exception is logged rather than rethrown. The method still falls through to
                // the delay and ProceedToInstall.
                AppendLog($"Váratlan hiba: {ex.Message}");
            }

            // The two-second pause keeps the final log lines on screen before the page changes.
            await Task.Delay(2000);
            _main.ProceedToInstall();
        }

        private void AppendLog(string text)
        {
            // Each entry gets an HH:mm:ss prefix, and ScrollToEnd keeps the newest line visible.
            LogText.Text += $"{DateTime.Now:HH:mm:ss}  {text}\n";
            LogText.ScrollToEnd();
        }
    }
}
