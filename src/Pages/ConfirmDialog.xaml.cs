/*
 * Shows an in-page confirmation overlay and turns the user's answer into an awaitable bool.
 * ShowAsync fills in the text and icon, makes the control visible and returns a fresh task. The
 * confirm button completes that task with true. The cancel button or a click on the backdrop hides
 * the overlay and completes it with false.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LanraVio.Pages;

public partial class ConfirmDialog : UserControl
{
    /// <summary>
    /// Null until the first ShowAsync. TrySetResult makes any further click after completion a
    /// no-op.
    /// </summary>
    private TaskCompletionSource<bool>? _tcs;

    public ConfirmDialog()
    {
        InitializeComponent();
    }

    public Task<bool> ShowAsync(string title, string message, string confirmText = "Igen", string cancelText = "Mégse", DialogType type = DialogType.Warning)
    {
        DialogTitle.Text = title;
        DialogMessage.Text = message;
        BtnConfirm.Content = confirmText;
        BtnCancel.Content = cancelText;

        // A type outside the three cases keeps whatever icon and colour the previous call set.
        switch (type)
        {
            case DialogType.Warning:
                DialogIcon.Text = "\uE7BA";
                DialogIcon.Foreground = (Brush)FindResource("WarningBrush");
                break;
            case DialogType.Question:
                DialogIcon.Text = "\uE9CE";
                DialogIcon.Foreground = (Brush)FindResource("AccentBrush");
                break;
            case DialogType.Error:
                DialogIcon.Text = "\uE711";
                DialogIcon.Foreground = (Brush)FindResource("ErrorBrush");
                break;
        }

        Visibility = Visibility.Visible;
        _tcs = new TaskCompletionSource<bool>();
        return _tcs.Task;
    }

    private void BtnConfirm_Click(object sender, RoutedEventArgs e)
    {
        Visibility = Visibility.Collapsed;
        _tcs?.TrySetResult(true);
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        Visibility = Visibility.Collapsed;
        _tcs?.TrySetResult(false);
    }

    private void Backdrop_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        Visibility = Visibility.Collapsed;
        _tcs?.TrySetResult(false);
    }
}
