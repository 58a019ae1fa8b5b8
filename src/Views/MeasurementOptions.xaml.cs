using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for MeasurementOptions.xaml
    /// </summary>
    public partial class MeasurementOptions : Window
    {
        /// <summary>
        /// This is a top-level Window, not a UserControl hosted inside another view.
        /// </summary>
        public MeasurementOptions()
        {
            // Creates the window's XAML content before any named element is used.
            InitializeComponent();
        }
    }
}
