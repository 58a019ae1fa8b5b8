/*
 * Dialog window whose save button writes the application's current settings to storage and then
 * closes itself.
 */
using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
        }

        private void ButtonSave_Click(object a_sender, RoutedEventArgs a_args)
        {
            // Saves before closing so the in-memory settings values are written before the window
            // is dismissed.
            Manager.Properties.Settings.Default.Save();
            Close();
        }
    }
}
