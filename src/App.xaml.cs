using System.Windows;

namespace Manager
{
    /// <summary>
    /// The program's start: opens the <see cref="Views.MainWindow"/>.
    /// </summary>
    public partial class App : Application
    {
    }
}
