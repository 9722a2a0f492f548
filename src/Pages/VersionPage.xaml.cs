/*
 * Wizard step that picks the Office release. The constructor ticks the radio button matching the
 * shared InstallConfig, and Validate writes the ticked choice back into it.
 */
using System;
using System.Windows.Controls;
using LanraVio.Models;

namespace LanraVio.Pages
{
    public partial class VersionPage : Page, IWizardPage
    {
        private readonly MainWindow _main;
        private readonly InstallConfig _config;

        public VersionPage(MainWindow main, InstallConfig config)
        {
            InitializeComponent();
            _main = main;
            _config = config;

            // A new config's Version is Office2024, the enum's first member, so that button starts
            // ticked.
            switch (_config.Version)
            {
                case OfficeVersion.Office2024: Rb2024.IsChecked = true; break;
                case OfficeVersion.Office2021: Rb2021.IsChecked = true; break;
                case OfficeVersion.Office2019: Rb2019.IsChecked = true; break;
                case OfficeVersion.Office2016: Rb2016.IsChecked = true; break;
            }
        }

        /// <summary>
        /// Always lets the wizard move on. If no button is ticked, Version keeps its previous
        /// value.
        /// </summary>
        public bool Validate()
        {
            if (Rb2024.IsChecked == true) _config.Version = OfficeVersion.Office2024;
            else if (Rb2021.IsChecked == true) _config.Version = OfficeVersion.Office2021;
            else if (Rb2019.IsChecked == true) _config.Version = OfficeVersion.Office2019;
            else if (Rb2016.IsChecked == true) _config.Version = OfficeVersion.Office2016;

            return true;
        }
    }
}
