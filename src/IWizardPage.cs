/*
 * Wizard pages implement Validate; VersionPage's saves its selection first.
 */
namespace LanraVio
{
    public interface IWizardPage
    {
        bool Validate();
    }
}
