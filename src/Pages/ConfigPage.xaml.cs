/*
 * Fills the wizard's settings step from the shared InstallConfig and writes the user's choices
 * back into it. The constructor presets the architecture buttons and the language list. For MSI
 * installs it hides app selection; otherwise it builds one checkbox per excludable app and locks
 * the ones the chosen edition cannot include. Validate reads the controls back and rebuilds the
 * excluded-app list from scratch, so it depends on the controls the constructor filled.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanraVio.Models;

namespace LanraVio.Pages;

public partial class ConfigPage : Page, IWizardPage
{
    private readonly MainWindow _main;
    private readonly InstallConfig _config;
    /// <summary>
    /// Holds only the generated app checkboxes. It stays empty for MSI installs, and Validate
    /// relies on that to leave AppsChosen false.
    /// </summary>
    private readonly List<CheckBox> _appCheckBoxes = new();

    public ConfigPage(MainWindow main, InstallConfig config)
    {
        InitializeComponent();
        _main = main;
        _config = config;

        bool isMsi = _config.IsMsiInstall;

        // Only a stored "32" selects the 32-bit button here; any other value leaves the buttons as
        // the page markup set them.
        if (_config.Architecture == "32") Rb32.IsChecked = true;
        // An MSI edition without a 32-bit build overrides a saved "32": the option is disabled and
        // 64-bit is forced.
        if (isMsi && _config.Edition != null && !_config.Edition.HasArchitecture("32"))
        {
            Rb32.IsEnabled = false;
            Rb64.IsChecked = true;
            ArchNote.Text = "A Professional Plus kiadáshoz csak 64-bites telepítő érhető el.";
            ArchNote.Visibility = Visibility.Visible;
        }

        foreach (var (tag, display) in LanguageList.Languages)
        {
            CbLanguage.Items.Add(new ComboBoxItem { Content = $"{display} ({tag})", Tag = tag });
        }
        for (int i = 0; i < CbLanguage.Items.Count; i++)
        {
            if ((string)((ComboBoxItem)CbLanguage.Items[i]).Tag == _config.Language)
            {
                CbLanguage.SelectedIndex = i;
                break;
            }
        }
        // If the saved language is missing or not in the list, the first entry is used.
        if (CbLanguage.SelectedIndex < 0) CbLanguage.SelectedIndex = 0;

        if (isMsi)
        {
            CbLanguage.IsEnabled = false;
            // The MSI path ignores the saved language and selects "hu-hu". If that tag is absent
            // the earlier selection stays, but the box is still locked.
            for (int i = 0; i < CbLanguage.Items.Count; i++)
            {
                if ((string)((ComboBoxItem)CbLanguage.Items[i]).Tag == "hu-hu")
                {
                    CbLanguage.SelectedIndex = i;
                    break;
                }
            }
            LanguageNote.Text = "Az Office 2016 telepítő ISO magyar nyelvű. A nyelv nem módosítható.";
            LanguageNote.Visibility = Visibility.Visible;
        }

        if (isMsi)
        {
            AppTitle.Visibility = Visibility.Collapsed;
            AppCheckBoxes.Visibility = Visibility.Collapsed;
            AppNote.Text = "Az alkalmazások kiválasztása a Microsoft telepítő felületén lehetséges.";
            AppNote.Visibility = Visibility.Visible;
        }
        else
        {
            foreach (var (id, label, defaultChecked, minLicense) in ExcludableApps.Apps)
            {
                // Once this page has saved a choice, it wins, even with no exclusions; before
                // that, each app's default is used.
                bool isIndividuallyChecked = _config.AppsChosen
                    ? !_config.ExcludedApps.Contains(id)
                    : defaultChecked;

                // The edition tier is read from substrings of ProductId. With no edition both
                // flags are false, so any app needing "proplus" or "standard+" is locked off.
                bool editionProPlus = _config.Edition != null && _config.Edition.ProductId.Contains("ProPlus");
                bool editionStandard = _config.Edition != null && _config.Edition.ProductId.Contains("Standard");

                bool isForcedExcluded = false;
                if (minLicense == "proplus" && !editionProPlus) isForcedExcluded = true;
                else if (minLicense == "standard+" && !editionProPlus && !editionStandard) isForcedExcluded = true;
                // Example: an app with minLicense "standard+" stays free under a ProductId
                // containing "Standard". Under a ProductId with neither substring it is unchecked
                // and disabled.
                bool isChecked = isForcedExcluded ? false : isIndividuallyChecked;

                var cb = new CheckBox
                {
                    Content = label,
                    IsChecked = isChecked,
                    IsEnabled = !isForcedExcluded,
                    Tag = id,
                    Style = (Style)FindResource("FluentCheckBox"),
                    Margin = new Thickness(0, 4, 24, 4),
                    MinWidth = 160
                };
                _appCheckBoxes.Add(cb);
                AppCheckBoxes.Children.Add(cb);
            }
        }
    }

    public bool Validate()
    {
        // Always returns true. Architecture becomes "64" only when the 64-bit button is checked,
        // so an unchecked pair yields "32".
        _config.Architecture = Rb64.IsChecked == true ? "64" : "32";
        if (CbLanguage.SelectedItem is ComboBoxItem langItem)
            _config.Language = (string)langItem.Tag;

        _config.ExcludedApps.Clear();
        _config.AppsChosen = _appCheckBoxes.Count > 0;
        foreach (var cb in _appCheckBoxes)
        {
            // Disabled boxes count as excluded even if checked, so a locked app always lands in
            // ExcludedApps.
            if (!(cb.IsChecked == true) || !cb.IsEnabled)
                _config.ExcludedApps.Add((string)cb.Tag);
        }

        return true;
    }
}
