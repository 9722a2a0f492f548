/*
 * Lists detected installations as pre-checked boxes and removes the checked ones. Each box's Tag
 * holds its InstalledOffice record. MSI entries are uninstalled one at a time through msiexec as
 * the loop reaches them. Click-to-Run entries are collected and removed together in a single
 * deployment-tool run driven by a generated remove XML. An optional license cleanup follows, then
 * DetectOffice rebuilds the list so the page shows what is left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using LanraVio.Models;
using LanraVio.Services;

namespace LanraVio.Pages
{
    public partial class RemovePage : Page
    {
        private readonly MainWindow _main;
        /// <summary>
        /// Last detection result, replaced on each DetectOffice call and read afterwards to decide
        /// whether the remove button stays enabled.
        /// </summary>
        private List<InstalledOffice> _detected;

        public RemovePage(MainWindow main)
        {
            InitializeComponent();
            _main = main;
            // Detection runs on Loaded rather than in the constructor, and runs again after each
            // removal.
            Loaded += (s, e) => DetectOffice();
        }

        private void DetectOffice()
        {
            _detected = OfficeDetector.Detect();
            // The panel is rebuilt from scratch, so boxes from an earlier scan do not remain.
            OfficeListPanel.Children.Clear();

            // With nothing found, the remove button and the license cleanup option are withdrawn.
            if (_detected.Count == 0)
            {
                NoOfficeText.Visibility = Visibility.Visible;
                LicenseCleanupPanel.Visibility = Visibility.Collapsed;
                BtnRemove.IsEnabled = false;
                return;
            }

            foreach (var office in _detected)
            {
                // The version is appended in parentheses only when it is known; Tag keeps the
                // record for the remove handler.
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

        private async void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            var confirm = await _main.ConfirmAsync(
                "Office eltávolítás",
                "Biztosan el szeretné távolítani a kiválasztott Office telepítéseket?",
                "Eltávolítás", "Mégse", DialogType.Warning);
            if (!confirm) return;

            BtnRemove.IsEnabled = false;
            LogPanel.Visibility = Visibility.Visible;

            try
            {
                var c2rProducts = new List<string>();

                // Only checked boxes count. MSI removals are awaited inside this loop, so they all
                // finish before any Click-to-Run work starts.
                foreach (var item in OfficeListPanel.Children)
                {
                    if (item is CheckBox cb && cb.IsChecked == true)
                    {
                        var office = (InstalledOffice)cb.Tag;
                        // Click-to-Run codes are only gathered here, empty ones included. Entries
                        // that are neither Click-to-Run nor carry a code are passed over without a
                        // log line.
                        if (office.IsClickToRun)
                        {
                            c2rProducts.Add(office.ProductCode);
                        }
                        else if (!string.IsNullOrEmpty(office.ProductCode))
                        {
                            AppendLog($"MSI eltávolítás: {office.DisplayName}");
                            // The code is round-tripped through Guid so msiexec gets the braced
                            // upper-case form; for example 0a1b2c3d-0000-0000-0000-000000000001
                            // becomes {0A1B2C3D-0000-0000-0000-000000000001}. A code that does not
                            // parse is logged and skipped.
                            if (!Guid.TryParse(office.ProductCode, out var productGuid))
                            {
                                AppendLog($"Érvénytelen termékkód: {office.ProductCode}");
                                continue;
                            }
                            var runner = new ProcessRunner();
                            runner.OutputReceived += msg =>
                                Dispatcher.Invoke(() => AppendLog(msg));
                            var exitCode = await runner.RunAsync("msiexec", $"/x {productGuid.ToString("B").ToUpperInvariant()} /qb", true);
                            AppendLog($"MSI exit code: {exitCode}");
                        }
                    }
                }

                if (c2rProducts.Count > 0)
                {
                    AppendLog($"Click-to-Run termékek eltávolítása: {string.Join(", ", c2rProducts)}");

                    var downloader = new OdtDownloader();
                    downloader.StatusChanged += msg =>
                        Dispatcher.Invoke(() => AppendLog(msg));

                    // A failed download returns early, so license cleanup and the list refresh are
                    // skipped and the close button is not shown.
                    if (!await downloader.DownloadAndExtractAsync())
                    {
                        AppendLog("HIBA: Az ODT letöltése sikertelen.");
                        BtnRemove.IsEnabled = true;
                        return;
                    }

                    var removeXml = OdtXmlGenerator.GenerateRemoveProducts(c2rProducts.ToArray());
                    // Written next to the tool as remove.xml, replacing any earlier one.
                    var xmlPath = Path.Combine(downloader.OdtFolder, "remove.xml");
                    File.WriteAllText(xmlPath, removeXml);

                    AppendLog("Remove XML:");
                    AppendLog(removeXml);
                    AppendLog("");
                    AppendLog("Futtatás: setup.exe /configure remove.xml");
                    AppendLog("Ez eltarthat néhány percig...");

                    var exitCode = await downloader.RunRemoveAsync(xmlPath,
                        msg => Dispatcher.Invoke(() => AppendLog(msg)));

                    AppendLog($"setup.exe exit code: {exitCode}");
                    // A non-zero code is only reported; the handler still goes on to cleanup and
                    // re-detection.
                    if (exitCode == 0)
                    {
                        AppendLog("Office sikeresen eltávolítva.");
                    }
                    else
                    {
                        AppendLog($"FIGYELEM: Az eltávolítás nem sikerült (kód: {exitCode})");
                        AppendLog("Próbálja meg manuálisan: Vezérlőpult > Programok eltávolítása");
                    }
                }

                if (CbCleanLicense.IsChecked == true)
                {
                    AppendLog("");
                    AppendLog("Licenc-adatbázis tisztítása...");
                    var licMgr = new LicenseManager();
                    if (licMgr.FindOspp())
                    {
                        var licResult = await licMgr.RemoveAllKeysAsync();
                        AppendLog(licResult);
                    }
                    else
                    {
                        AppendLog("Az ospp.vbs nem található — licenc-tisztítás kihagyva.");
                    }
                }

                AppendLog("");
                AppendLog("Kész. Lista frissítése...");
                // Re-detection shows what actually remains rather than what was checked.
                DetectOffice();

                if (_detected.Count == 0)
                    AppendLog("Nincs több telepített Office.");
            }
            catch (Exception ex)
            {
                // The error is logged with its stack trace, and the button and close-button lines
                // below still run.
                AppendLog($"Váratlan hiba: {ex.Message}");
                AppendLog(ex.StackTrace);
            }

            // Stays enabled only while detection still finds something to remove.
            BtnRemove.IsEnabled = _detected.Count > 0;
            _main.ShowCloseButton();
        }

        private void AppendLog(string text)
        {
            LogText.Text += $"{DateTime.Now:HH:mm:ss}  {text}\n";
            LogText.ScrollToEnd();
        }
    }
}
