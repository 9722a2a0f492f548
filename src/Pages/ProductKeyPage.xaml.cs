/*
 * Provides a wizard page where the user enters an optional product key or skips it, and stores the
 * result in the shared InstallConfig when Validate is called. The constructor pre-fills the boxes
 * from an existing key by splitting it on dashes. Typing is filtered to letters and digits with
 * auto-advance at five characters, and pasting longer text spreads it over the boxes. Validate
 * treats the skip checkbox or five empty boxes as no key (null). Otherwise it requires five boxes
 * of five alphanumerics and stores them upper-cased and joined with dashes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using LanraVio.Models;

namespace LanraVio.Pages
{
    public partial class ProductKeyPage : Page, IWizardPage
    {
        private readonly MainWindow _main;
        private readonly InstallConfig _config;
        private readonly TextBox[] _keyBoxes;
        /// <summary>
        /// Set while code writes Text, so KeyBox_TextChanged returns early instead of filtering or
        /// advancing.
        /// </summary>
        private bool _suppressAutoTab;

        public ProductKeyPage(MainWindow main, InstallConfig config)
        {
            InitializeComponent();
            _main = main;
            _config = config;

            _keyBoxes = new[] { Key1, Key2, Key3, Key4, Key5 };

            // Only the first five dash-separated parts are used. "ABCDE-FGHIJ" fills two boxes and
            // leaves three empty.
            if (!string.IsNullOrEmpty(_config.ProductKey))
            {
                var parts = _config.ProductKey.Split('-');
                for (int i = 0; i < parts.Length && i < 5; i++)
                    _keyBoxes[i].Text = parts[i];
            }

            foreach (var box in _keyBoxes)
                DataObject.AddPastingHandler(box, OnPaste);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.DataObject.GetDataPresent(typeof(string))) return;

            var text = (string)e.DataObject.GetData(typeof(string));
            var clean = Regex.Replace(text, "[^A-Za-z0-9]", "");

            if (clean.Length <= 5) return; // let default paste handle short text

            // The default paste is cancelled so the raw clipboard text never reaches the focused
            // box.
            e.CancelCommand();
            _suppressAutoTab = true;

            // Text is split into five-character chunks, for example 12 characters become 5, 5 and
            // 2 in boxes 1–3, with boxes 4–5 unchanged. Characters past 25 are dropped.
            for (int i = 0; i < 5; i++)
            {
                int start = i * 5;
                if (start < clean.Length)
                {
                    int len = Math.Min(5, clean.Length - start);
                    _keyBoxes[i].Text = clean.Substring(start, len).ToUpper();
                }
            }

            _suppressAutoTab = false;
            _keyBoxes[4].Focus();
            _keyBoxes[4].CaretIndex = _keyBoxes[4].Text.Length;
            // A stale validation error is hidden once the boxes change.
            ValidationMessage.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void KeyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppressAutoTab) return;
            var current = (TextBox)sender;

            // Filter non-alphanumeric
            var text = current.Text;
            // Stripping non-alphanumerics rewrites Text, so the guard stops that assignment from
            // re-entering this handler.
            var clean = Regex.Replace(text, "[^A-Za-z0-9]", "");
            if (clean != text)
            {
                _suppressAutoTab = true;
                current.Text = clean;
                current.CaretIndex = clean.Length;
                _suppressAutoTab = false;
            }

            // Auto-advance to next box on 5 chars
            if (current.Text.Length == 5)
            {
                // The last box has no successor, so the loop stops one short of it.
                for (int i = 0; i < _keyBoxes.Length - 1; i++)
                {
                    if (_keyBoxes[i] == current)
                    {
                        _keyBoxes[i + 1].Focus();
                        break;
                    }
                }
            }

            // Any edit hides an earlier validation error until the next Validate call.
            ValidationMessage.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void CbSkipKey_Changed(object sender, RoutedEventArgs e)
        {
            bool skip = CbSkipKey.IsChecked == true;
            foreach (var box in _keyBoxes)
            {
                // Skipping clears and disables the boxes. Unchecking re-enables them but does not
                // restore the cleared text.
                box.IsEnabled = !skip;
                if (skip) box.Text = "";
            }
            ValidationMessage.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The wizard calls this to decide whether it may move on. It writes _config.ProductKey on
        /// every successful return.
        /// </summary>
        public bool Validate()
        {
            if (CbSkipKey.IsChecked == true)
            {
                _config.ProductKey = null;
                return true;
            }

            // Check if all boxes are empty (treat as skip)
            bool allEmpty = true;
            foreach (var box in _keyBoxes)
            {
                if (!string.IsNullOrEmpty(box.Text))
                {
                    allEmpty = false;
                    break;
                }
            }

            // With no text in any box the key counts as skipped, the same as ticking the checkbox.
            if (allEmpty)
            {
                _config.ProductKey = null;
                return true;
            }

            // Validate each box
            foreach (var box in _keyBoxes)
            {
                // A partly filled key, for example one box left empty among four full ones, fails
                // here and shows the message.
                if (box.Text.Length != 5 || !Regex.IsMatch(box.Text, "^[A-Za-z0-9]{5}$"))
                {
                    ValidationMessage.Text = "A termékkulcsnak 5 x 5 alfanumerikus karakterből kell állnia.";
                    ValidationMessage.Visibility = System.Windows.Visibility.Visible;
                    return false;
                }
            }

            // Upper-casing here makes typed lowercase and pasted uppercase produce the same stored
            // key.
            _config.ProductKey = string.Join("-", Key1.Text, Key2.Text, Key3.Text, Key4.Text, Key5.Text).ToUpper();
            return true;
        }
    }
}
