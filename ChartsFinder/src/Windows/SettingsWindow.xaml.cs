/*
 * Settings dialog: its save button writes the current values of the application's default settings
 * to storage and then closes the window.
 */
using System.Windows;

namespace ChartsFinder.Windows
{
    /// <summary>
    /// Logique d'interaction pour SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        private void but_save_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Save();
            Close();
        }
    }
}
