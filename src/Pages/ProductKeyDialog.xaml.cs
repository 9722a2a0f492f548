/*
 * Provides a five-box product-key overlay that callers await. ShowAsync clears the boxes, shows
 * the control and returns a task. That task completes with the dashed upper-case key on OK, or
 * with null on Cancel or a backdrop click. Typing is filtered to letters and digits and moves to
 * the next box at five characters. A paste of more than five usable characters is spread across
 * the boxes. OK is enabled only while all five boxes hold exactly five alphanumerics.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanraVio.Pages
{
    public partial class ProductKeyDialog : UserControl
    {
        /// <summary>
        /// A new source is created on each ShowAsync. The close handlers use TrySetResult, so a
        /// second close of the same task is ignored.
        /// </summary>
        private TaskCompletionSource<string> _tcs;
        private readonly TextBox[] _keyBoxes;
        /// <summary>
        /// Set while code assigns Text, so KeyBox_TextChanged does not re-filter or auto-advance
        /// during that change.
        /// </summary>
        private bool _suppress;

        public ProductKeyDialog()
        {
            InitializeComponent();
            _keyBoxes = new[] { DKey1, DKey2, DKey3, DKey4, DKey5 };

            foreach (var box in _keyBoxes)
                DataObject.AddPastingHandler(box, OnPaste);
        }

        public Task<string> ShowAsync()
        {
            foreach (var box in _keyBoxes)
                box.Text = "";
            BtnOk.IsEnabled = false;
            Visibility = Visibility.Visible;
            DKey1.Focus();
            _tcs = new TaskCompletionSource<string>();
            return _tcs.Task;
        }

        /// <summary>
        /// For example, "abcde" in every box gives "ABCDE-ABCDE-ABCDE-ABCDE-ABCDE". Typed lowercase
        /// is upper-cased only here.
        /// </summary>
        private string GetFullKey() =>
            string.Join("-", DKey1.Text, DKey2.Text, DKey3.Text, DKey4.Text, DKey5.Text).ToUpper();

        private bool IsKeyComplete()
        {
            foreach (var box in _keyBoxes)
            {
                if (box.Text.Length != 5 || !Regex.IsMatch(box.Text, "^[A-Za-z0-9]{5}$"))
                    return false;
            }
            return true;
        }

        private void KeyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppress) return;
            var current = (TextBox)sender;

            // Anything that is not an ASCII letter or digit is stripped. The caret is moved to the
            // end because replacing Text resets it.
            var clean = Regex.Replace(current.Text, "[^A-Za-z0-9]", "");
            if (clean != current.Text)
            {
                _suppress = true;
                current.Text = clean;
                current.CaretIndex = clean.Length;
                _suppress = false;
            }

            if (current.Text.Length == 5)
            {
                // The loop stops before the last index, so filling the fifth box never moves
                // focus.
                for (int i = 0; i < _keyBoxes.Length - 1; i++)
                {
                    if (_keyBoxes[i] == current)
                    {
                        _keyBoxes[i + 1].Focus();
                        break;
                    }
                }
            }

            BtnOk.IsEnabled = IsKeyComplete();
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.DataObject.GetDataPresent(typeof(string))) return;

            var text = (string)e.DataObject.GetData(typeof(string));
            var clean = Regex.Replace(text, "[^A-Za-z0-9]", "");

            // Five or fewer characters go to the default paste, and TextChanged filters them
            // afterwards.
            if (clean.Length <= 5) return;

            e.CancelCommand();
            _suppress = true;

            // The text is split into chunks of five. 12 characters fill boxes 1–3 with 5, 5 and 2
            // characters and leave boxes 4–5 untouched. 27 characters fill all five boxes and drop
            // the last 2.
            for (int i = 0; i < 5; i++)
            {
                int start = i * 5;
                if (start < clean.Length)
                {
                    int len = Math.Min(5, clean.Length - start);
                    _keyBoxes[i].Text = clean.Substring(start, len).ToUpper();
                }
            }

            _suppress = false;
            // Focus always lands on the last box, even when the paste filled fewer boxes.
            _keyBoxes[4].Focus();
            _keyBoxes[4].CaretIndex = _keyBoxes[4].Text.Length;
            BtnOk.IsEnabled = IsKeyComplete();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            // The null check covers a click on OK before ShowAsync has ever run.
            _tcs?.TrySetResult(GetFullKey());
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            _tcs?.TrySetResult(null);
        }

        private void Backdrop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Click outside dialog → cancel
            Visibility = Visibility.Collapsed;
            _tcs?.TrySetResult(null);
        }
    }
}
