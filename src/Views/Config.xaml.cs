using System.Windows.Controls;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Config.xaml
    /// </summary>
    public partial class Config : UserControl
    {
        public Config()
        {
            // Loads the XAML layout; named controls exist only after this.
            InitializeComponent();
        }
    }
}
