/*
 * Dialog kinds for ConfirmAsync. TroubleshootPage uses Question and Warning.
 */
namespace LanraVio.Pages
{
    public enum DialogType
    {
        Warning,
        Question,
        Error
    }
}
