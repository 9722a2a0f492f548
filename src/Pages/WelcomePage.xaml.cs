/*
 * Start page whose three buttons hand control to MainWindow to begin the install, removal or
 * license flow. The page keeps no state beyond its MainWindow reference.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanraVio.Pages
{
    public partial class WelcomePage : Page
    {
        private readonly MainWindow _main;

        public WelcomePage(MainWindow main)
        {
            InitializeComponent();
            _main = main;
        }

        private void InstallClick(object sender, RoutedEventArgs e)
        {
            _main.StartInstallFlow();
        }

        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            _main.StartRemoveFlow();
        }

        private void LicenseClick(object sender, RoutedEventArgs e)
        {
            _main.StartLicenseFlow();
        }
    }
}
