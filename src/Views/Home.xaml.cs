using System.Windows.Controls;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Home.xaml
    /// </summary>
    public partial class Home : UserControl
    {
        public Home()
        {
            // Loads the XAML-defined content; keep this first in the constructor.
            InitializeComponent();
        }
    }
}
