/*
 * Shows the Office product keys that ospp.vbs reports through LicenseManager, and lets the user
 * install and activate a key, remove one key, or remove all keys. RefreshStatus is the single
 * rebuild path: it locates the script, reads the status text, parses it into _entries and redraws
 * one card per entry. Each action handler first gets a confirmation or a key from MainWindow, then
 * calls LicenseManager, then refreshes. The refresh replaces the cards and their buttons, so a
 * handler restores its own button only when the call fails. Raw command output goes into
 * OutputText inside a details expander, and opening or closing it resizes the main window.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanraVio.Services;

namespace LanraVio.Pages
{
    public partial class TroubleshootPage : Page
    {
        private readonly MainWindow _main;
        private readonly LicenseManager _licenseManager = new LicenseManager();
        /// <summary>
        /// Entries from the last successful status read. BuildKeyCards and the remove-all prompt
        /// read it. It is replaced only when a read succeeds, so a failed read or a missing script
        /// keeps the previous list.
        /// </summary>
        private List<LicenseEntry> _entries = new List<LicenseEntry>();

        public TroubleshootPage(MainWindow main)
        {
            InitializeComponent();
            _main = main;

            // The first status read runs on each Loaded event rather than in the constructor.
            Loaded += async (s, e) => await RefreshStatus();
        }

        /// <summary>
        /// Clears every result area and disables refresh before any work, so the button cannot
        /// start a second refresh while one runs. Every exit path below re-enables BtnRefresh.
        /// </summary>
        private async Task RefreshStatus()
        {
            OutputText.Text = "";
            OsppPathText.Text = "";
            KeyCardsPanel.Children.Clear();
            BtnRemoveAll.IsEnabled = false;
            // Remove-all starts hidden on every refresh. Only BuildKeyCards shows it again.
            BtnRemoveAll.Visibility = Visibility.Collapsed;
            BtnRefresh.IsEnabled = false;

            // Keresési állapot
            var searchingText = new TextBlock
            {
                Text = "Keresés folyamatban...",
                FontSize = 13,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 8, 0, 8)
            };
            // Placeholder shown while FindOspp and the status call run. Each later branch clears
            // the panel before drawing its own content.
            KeyCardsPanel.Children.Add(searchingText);

            // Nothing else can run without the script. This branch shows an error card and returns
            // early, leaving OsppPathText empty and _entries unchanged.
            if (!_licenseManager.FindOspp())
            {
                KeyCardsPanel.Children.Clear();

                var noOsppCard = new Border
                {
                    Background = (System.Windows.Media.Brush)FindResource("CardBrush"),
                    BorderBrush = (System.Windows.Media.Brush)FindResource("BorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(16, 14, 16, 14),
                    Margin = new Thickness(0, 0, 0, 6)
                };
                var noOsppContent = new StackPanel();
                noOsppContent.Children.Add(new TextBlock
                {
                    Text = "Az ospp.vbs nem található",
                    FontSize = 14,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = (System.Windows.Media.Brush)FindResource("ErrorBrush")
                });
                noOsppContent.Children.Add(new TextBlock
                {
                    Text = "Nincs telepített Microsoft Office, vagy nem a szokásos helyre lett telepítve.",
                    FontSize = 12,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 4, 0, 0)
                });
                noOsppCard.Child = noOsppContent;
                KeyCardsPanel.Children.Add(noOsppCard);
                BtnRefresh.IsEnabled = true;
                return;
            }

            OsppPathText.Text = $"ospp.vbs helye: {_licenseManager.OsppPath}";

            try
            {
                var output = await _licenseManager.GetStatusAsync();
                OutputText.Text = output;

                // The cards come from the same text just placed in OutputText, so the details view
                // and the cards describe one status read.
                _entries = _licenseManager.ParseLicenseEntries(output);
                BuildKeyCards();
            }
            catch (Exception ex)
            {
                // Removes the placeholder, and the error message replaces the output so the user
                // sees why no cards appeared.
                KeyCardsPanel.Children.Clear();
                OutputText.Text = $"Hiba a lekérdezés során: {ex.Message}";
            }

            BtnRefresh.IsEnabled = true;
        }

        /// <summary>
        /// Relies on RefreshStatus having hidden BtnRemoveAll, because this method only ever shows
        /// it.
        /// </summary>
        private void BuildKeyCards()
        {
            KeyCardsPanel.Children.Clear();

            // An empty parse result gets one informational card instead of a blank panel, and
            // remove-all stays hidden.
            if (_entries.Count == 0)
            {
                var noKeyCard = new Border
                {
                    Background = (System.Windows.Media.Brush)FindResource("CardBrush"),
                    BorderBrush = (System.Windows.Media.Brush)FindResource("BorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(16, 14, 16, 14)
                };
                noKeyCard.Child = new TextBlock
                {
                    Text = "Nincs telepített termékkulcs.",
                    FontSize = 13,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush")
                };
                KeyCardsPanel.Children.Add(noKeyCard);
                return;
            }

            // Example: one entry leaves remove-all hidden, while two or more entries show it.
            if (_entries.Count > 1)
            {
                BtnRemoveAll.Visibility = Visibility.Visible;
                BtnRemoveAll.IsEnabled = true;
            }

            foreach (var entry in _entries)
            {
                KeyCardsPanel.Children.Add(CreateKeyCard(entry));
            }
        }

        /// <summary>
        /// Two-column card with the text in the stretching left column and the buttons in the
        /// auto-sized right column. Long names are therefore cut with an ellipsis instead of
        /// pushing the buttons aside.
        /// </summary>
        private Border CreateKeyCard(LicenseEntry entry)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var infoPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };

            var nameText = new TextBlock
            {
                Text = string.IsNullOrEmpty(entry.LicenseName) ? "Ismeretlen licenc" : entry.LicenseName,
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            infoPanel.Children.Add(nameText);

            // Status line priority: a non-empty ErrorDescription wins, then Status, then
            // Description, which may itself be empty.
            var statusDesc = !string.IsNullOrEmpty(entry.ErrorDescription) ? entry.ErrorDescription
                           : !string.IsNullOrEmpty(entry.Status) ? entry.Status
                           : entry.Description;

            var statusText = new TextBlock
            {
                Text = statusDesc,
                FontSize = 11,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            infoPanel.Children.Add(statusText);

            // Only the last five characters are shown, behind a fixed mask.
            var keyText = new TextBlock
            {
                Text = $"Kulcs: *****-{entry.Last5}",
                FontSize = 11,
                FontFamily = new System.Windows.Media.FontFamily("Consolas"),
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 2, 0, 0)
            };
            infoPanel.Children.Add(keyText);

            Grid.SetColumn(infoPanel, 0);
            grid.Children.Add(infoPanel);

            var btnPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };

            var btnActivate = new Button
            {
                Content = "Aktiválás",
                Style = (Style)FindResource("PrimaryButton"),
                Padding = new Thickness(14, 6, 14, 6),
                FontSize = 12,
                Tag = entry.Last5
            };
            btnActivate.Click += BtnActivateSingle_Click;
            btnPanel.Children.Add(btnActivate);

            // Tag holds the key's last five characters. BtnRemoveSingle_Click reads it back to
            // tell LicenseManager which key to remove.
            var btnRemove = new Button
            {
                Content = "Eltávolítás",
                Style = (Style)FindResource("SecondaryButton"),
                Padding = new Thickness(14, 6, 14, 6),
                FontSize = 12,
                Tag = entry.Last5,
                Margin = new Thickness(6, 0, 0, 0)
            };
            btnRemove.Click += BtnRemoveSingle_Click;
            btnPanel.Children.Add(btnRemove);

            Grid.SetColumn(btnPanel, 1);
            grid.Children.Add(btnPanel);

            return new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("CardBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("BorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 10, 16, 10),
                Margin = new Thickness(0, 0, 0, 6),
                Child = grid
            };
        }

        /// <summary>
        /// Prompts for a key through MainWindow, installs it, then runs activation, appending each
        /// step's output to OutputText.
        /// </summary>
        private async void BtnActivateSingle_Click(object sender, RoutedEventArgs e)
        {
            var key = await _main.AskProductKeyAsync();
            // A null or empty key means the prompt was cancelled or left blank, and nothing
            // changes.
            if (string.IsNullOrEmpty(key)) return;

            var btn = (Button)sender;
            btn.IsEnabled = false;
            btn.Content = "...";

            // Opens the details so the log stays visible while it grows.
            DetailsExpander.IsExpanded = true;
            OutputText.Text = $"Termékkulcs telepítése: {key}\n";

            try
            {
                var installOutput = await _licenseManager.InstallKeyAsync(key);
                OutputText.Text += installOutput + "\n";

                OutputText.Text += "Aktiválás...\n";
                var activateOutput = await _licenseManager.ActivateAsync();
                OutputText.Text += activateOutput;

                // On success the cards are rebuilt, which replaces this button. That is why it is
                // restored only in the catch block. The refresh clears the box, so this run's log
                // is put back above the status output.
                var log = OutputText.Text;
                await RefreshStatus();
                OutputText.Text = log + "\n" + OutputText.Text;
            }
            catch (Exception ex)
            {
                OutputText.Text += $"\nHiba: {ex.Message}";
                btn.IsEnabled = true;
                btn.Content = "Aktiválás";
            }
        }

        /// <summary>
        /// Confirms using the masked key, removes the key by its last five characters, then
        /// refreshes. RefreshStatus clears OutputText, so the removal command's own output is not
        /// kept.
        /// </summary>
        private async void BtnRemoveSingle_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            var last5 = (string)btn.Tag;

            var confirm = await _main.ConfirmAsync("Kulcs eltávolítása",
                $"Biztosan el szeretné távolítani a *****-{last5} kulcsot?",
                "Eltávolítás", "Mégse", DialogType.Question);
            if (!confirm) return;

            // Disabled only after confirmation, so the same key is not submitted again while the
            // call runs.
            btn.IsEnabled = false;
            btn.Content = "...";

            try
            {
                await _licenseManager.RemoveKeyAsync(last5);
                await RefreshStatus();
            }
            catch (Exception ex)
            {
                OutputText.Text += $"\nHiba: {ex.Message}";
                btn.IsEnabled = true;
                btn.Content = "Eltávolítás";
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await RefreshStatus();
        }

        /// <summary>
        /// The prompt quotes _entries.Count from the last successful read.
        /// </summary>
        private async void BtnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var confirm = await _main.ConfirmAsync("Összes kulcs eltávolítása",
                $"Biztosan el szeretné távolítani az összes telepített termékkulcsot ({_entries.Count} db)?\n\nEz nem töröl adatot, csak az aktivációs állapotot állítja vissza.",
                "Összes eltávolítása", "Mégse", DialogType.Warning);
            if (!confirm) return;

            // Both buttons stay disabled during removal. On success RefreshStatus resets them, and
            // the last line re-enables refresh on either path.
            BtnRemoveAll.IsEnabled = false;
            BtnRefresh.IsEnabled = false;

            try
            {
                await _licenseManager.RemoveAllKeysAsync();
                await RefreshStatus();
            }
            catch (Exception ex)
            {
                OutputText.Text += $"\nHiba: {ex.Message}";
            }

            BtnRefresh.IsEnabled = true;
        }

        /// <summary>
        /// The heights 680 and 550 pair the expanded and collapsed layouts of the details area.
        /// </summary>
        private void DetailsExpander_Expanded(object sender, RoutedEventArgs e)
        {
            _main.Height = 680;
        }

        private void DetailsExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            _main.Height = 550;
        }
    }
}
