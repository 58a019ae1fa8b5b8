using System.Windows.Controls;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Modbus.xaml
    /// </summary>
    public partial class Modbus : UserControl
    {
        public Modbus()
        {
            // Loads the XAML markup; named elements become available only afterwards.
            InitializeComponent();
        }
    }
}
