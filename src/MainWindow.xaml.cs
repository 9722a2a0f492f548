using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanraVio.Models;
using LanraVio.Pages;

namespace LanraVio;

/// <summary>
/// Hosts every page and owns the navigation between the flows, the wizard's Back / Next bar and
/// the confirm and key dialogs over the whole window.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// The install wizard's steps in order; a step's page is created anew whenever it is shown.
    /// </summary>
    private static readonly Func<MainWindow, InstallConfig, Page>[] WizardSteps =
    {
        (main, config) => new VersionPage(main, config),
        (main, config) => new EditionPage(main, config),
        (main, config) => new ConfigPage(main, config),
        (main, config) => new ProductKeyPage(main, config),
        (main, config) => new SummaryPage(main, config),
    };

    /// <summary>
    /// One config per install flow, shared by its wizard pages and the install itself.
    /// </summary>
    private InstallConfig _config;
    /// <summary>
    /// Index into WizardSteps, or -1 outside the wizard.
    /// </summary>
    private int _step = -1;
    private Page _page;

    public MainWindow()
    {
        InitializeComponent();
        ShowWelcome();
    }

    public void StartInstallFlow()
    {
        _config = new InstallConfig();
        ShowStep(0);
    }

    public void StartRemoveFlow() => ShowPage(new RemovePage(this), back: true, next: false);

    public void StartLicenseFlow() => ShowPage(new TroubleshootPage(this), back: true, next: false);

    public void ProceedToInstall()
    {
        var page = new ProgressPage(this, _config);
        ShowPage(page, back: false, next: false);
        page.StartInstallation();
    }

    public Task<bool> ConfirmAsync(string title, string message, string confirmText, string cancelText, DialogType type) =>
        ConfirmOverlay.ShowAsync(title, message, confirmText, cancelText, type);

    public Task<string> AskProductKeyAsync() => KeyOverlay.ShowAsync();

    public void ShowCloseButton() => BtnClose.Visibility = Visibility.Visible;

    private void ShowWelcome() => ShowPage(new WelcomePage(this), back: false, next: false);

    private void ShowStep(int step) => ShowPage(WizardSteps[step](this, _config), back: true, next: true, step);

    private void ShowPage(Page page, bool back, bool next, int step = -1)
    {
        _step = step;
        _page = page;
        ContentFrame.Content = page;
        BtnBack.Visibility = back ? Visibility.Visible : Visibility.Collapsed;
        BtnNext.Visibility = next ? Visibility.Visible : Visibility.Collapsed;
        BtnClose.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// From the first wizard step, the remove page or the troubleshooting page, Back returns to
    /// the welcome page.
    /// </summary>
    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        if (_step > 0) ShowStep(_step - 1);
        else ShowWelcome();
    }

    /// <summary>
    /// A page whose Validate fails keeps the wizard where it is; after the summary comes the check
    /// for installed Office, which runs its own buttons.
    /// </summary>
    private void BtnNext_Click(object sender, RoutedEventArgs e)
    {
        if (_page is IWizardPage wizardPage && !wizardPage.Validate()) return;

        if (_step < WizardSteps.Length - 1) ShowStep(_step + 1);
        else ShowPage(new PreInstallCheckPage(this), back: false, next: false);
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
}
