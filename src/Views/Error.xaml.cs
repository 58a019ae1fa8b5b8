using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Error.xaml
    /// </summary>
    public partial class Error : Window
    {
        public Error()
        {
            // Loads the XAML layout; named controls exist only after this.
            InitializeComponent();
        }
    }
}
