/*
 * Lists the editions offered for the configured version as card-style radio buttons and stores the
 * chosen one in the shared InstallConfig. The constructor loads the editions once and builds the
 * cards. Each card's Tag holds its index into that array, and Validate maps the checked card back
 * to an edition through that index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LanraVio.Models;

namespace LanraVio.Pages;

public partial class EditionPage : Page, IWizardPage
{
    private readonly MainWindow _main;
    private readonly InstallConfig _config;
    /// <summary>
    /// Card Tags are indexes into this array, so its order must not change once the cards are
    /// built.
    /// </summary>
    private readonly OfficeEdition[] _editions;

    public EditionPage(MainWindow main, InstallConfig config)
    {
        InitializeComponent();
        _main = main;
        _config = config;
        _editions = OfficeEdition.GetEditions(_config.Version);

        SubtitleText.Text = $"{_config.GetVersionDisplayName()} — melyik kiadást szeretné?";

        BuildEditionCards();
    }

    private void BuildEditionCards()
    {
        EditionPanel.Children.Clear();

        // Only one card is checked: the saved edition's when present, else the first. The cards are
        // not yet in one tree, so checking a second one would not uncheck the first.
        int saved = Array.FindIndex(_editions, ed => _config.Edition != null && _config.Edition.ProductId == ed.ProductId);

        // FindIndex returns -1 when no edition is saved or the saved ProductId is not offered;
        // Math.Max then checks the first card.
        for (int i = 0; i < _editions.Length; i++)
        {
            var ed = _editions[i];
            var rb = new RadioButton
            {
                GroupName = "Edition",
                IsChecked = i == Math.Max(saved, 0),
                Style = (Style)FindResource("CardRadioButton"),
                Margin = new Thickness(0, 0, 0, 10),
                Tag = i
            };

            var content = new StackPanel { Margin = new Thickness(8, 2, 8, 2) };
            content.Children.Add(new TextBlock
            {
                Text = ed.DisplayName,
                FontSize = 18,
                FontWeight = FontWeights.SemiBold
            });
            content.Children.Add(new TextBlock
            {
                Text = ed.Description,
                FontSize = 12,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 0)
            });

            rb.Content = content;
            EditionPanel.Children.Add(rb);
        }
    }

    public bool Validate()
    {
        // Returns false when no card is checked, for example when the version has no editions, and
        // leaves Edition unchanged in that case.
        foreach (var child in EditionPanel.Children)
        {
            if (child is RadioButton rb && rb.IsChecked == true)
            {
                int idx = (int)rb.Tag;
                _config.Edition = _editions[idx];
                return true;
            }
        }
        return false;
    }
}
