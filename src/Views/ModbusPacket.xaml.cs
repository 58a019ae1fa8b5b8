using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for ModbusPacket.xaml
    /// </summary>
    public partial class ModbusPacket : Window
    {
        /// <summary>
        /// This is a separate Window, unlike the UserControl views.
        /// </summary>
        public ModbusPacket()
        {
            // Builds the controls declared in the XAML; nothing named exists before this.
            InitializeComponent();
        }
    }
}
