/*
 * Fills the wizard's summary from the shared InstallConfig each time the page loads. On the ISO
 * path it describes the download and hides XML saving. On the deployment-tool path it previews the
 * XML from the same generator the progress page uses and lets the user save a copy.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using LanraVio.Models;
using LanraVio.Services;

namespace LanraVio.Pages
{
    public partial class SummaryPage : Page, IWizardPage
    {
        private readonly MainWindow _main;
        private readonly InstallConfig _config;
        /// <summary>
        /// Set only on the deployment-tool path, which is also the only path where BtnSaveXml is
        /// visible, so the save handler writes this value.
        /// </summary>
        private string _generatedXml;

        public SummaryPage(MainWindow main, InstallConfig config)
        {
            InitializeComponent();
            _main = main;
            _config = config;

            // Refreshing on Loaded picks up changes made on earlier pages after this page was
            // created.
            Loaded += (s, e) => RefreshSummary();
        }

        private void RefreshSummary()
        {
            SumVersion.Text = _config.GetVersionDisplayName();
            SumEdition.Text = _config.Edition?.DisplayName ?? "-";
            SumArch.Text = _config.Architecture + "-bit";
            SumLanguage.Text = _config.GetLanguageDisplayName() + " (" + _config.Language + ")";
            SumKey.Text = string.IsNullOrEmpty(_config.ProductKey) ? "Nincs megadva" : _config.ProductKey;

            if (_config.IsMsiInstall)
            {
                SumExcluded.Text = "(a Microsoft telepítőben választható)";
                // A null URL is shown as a not-available note instead.
                var isoUrl = _config.GetIsoUrl();
                XmlPreview.Text = $"Telepítési mód: ISO letöltés + MSI telepítő\n" +
                                  $"ISO URL: {isoUrl ?? "Nem elérhető"}\n\n" +
                                  $"A telepítő ISO fájl letöltése után a Microsoft Office\n" +
                                  $"saját telepítője indul el automatikusan.";
                BtnSaveXml.Visibility = Visibility.Collapsed;
            }
            else
            {
                SumExcluded.Text = _config.ExcludedApps.Count > 0
                    ? string.Join(", ", _config.ExcludedApps)
                    : "Nincs (minden alkalmazás települ)";

                _generatedXml = OdtXmlGenerator.Generate(_config);
                XmlPreview.Text = _generatedXml;
                BtnSaveXml.Visibility = Visibility.Visible;
            }
        }

        private void BtnSaveXml_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog
            {
                Filter = "XML fájl (*.xml)|*.xml",
                FileName = "configuration.xml"
            };
            if (dlg.ShowDialog() == true)
            {
                // Writes the XML captured at the last refresh, replacing the chosen file if it
                // exists.
                File.WriteAllText(dlg.FileName, _generatedXml);
                MessageBox.Show($"XML sikeresen mentve:\n{dlg.FileName}", "Mentés",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// The summary has no input of its own, so it never blocks moving on.
        /// </summary>
        public bool Validate() => true;
    }
}
